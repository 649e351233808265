/*
 * Request and response shapes of the access API for creating a user. Both responses carry Sucesso
 * and Validacao from ApiAcessoBaseResponse, and Validacao starts empty rather than null. In the
 * create request, members marked JsonIgnore are skipped by Newtonsoft.Json in both directions, so
 * they must be set in code after deserialising.
 */
namespace IXTEREN.Acesso.Modelos
{
    public class ApiAcessoBaseResponse
    {
        public bool Sucesso { get; set; }
        public string Validacao { get; set; } = string.Empty;
    }
    public class ApiAcessoIncluirResponse : IXTEREN.Acesso.Modelos.ApiAcessoBaseResponse
    {
        public int CodigoUsuario { get; set; }
    }
    public class ApiAcessoIncluirUsuarioRequest
    {
        public System.DateTime DataNascimento { get; set; }
        /// <summary>
        /// TipoUsuario, PerfilUsuario, TipoAcessoUsuario and TipoProduto arrive as plain ints, not
        /// enums, so deserialising accepts any number.
        /// </summary>
        public int TipoUsuario { get; set; }
        public int PerfilUsuario { get; set; }
        public int TipoAcessoUsuario { get; set; }
        public int CodigoAlcada { get; set; }
        public string Login { get; set; } = string.Empty;
        public string NomeUsuario { get; set; } = string.Empty;
        public string Senha { get; set; } = string.Empty;
        public string CPF { get; set; } = string.Empty;
        public bool ConsultaNaoPerturbeManual { get; set; }
        public bool ConsultaNaoPerturbeBase { get; set; }
        public bool VisualizacaoPropria { get; set; }
        public bool BloqueiaIPAcesso { get; set; }
        public int TipoAcessoProduto { get; set; }
        public string Email { get; set; } = string.Empty;
        public string CodigoExterno { get; set; } = string.Empty;
        /// <summary>
        /// OrigemUsuario and GruposUsuario have no initialiser and stay null when the JSON omits
        /// them.
        /// </summary>
        public IXTEREN.Acesso.Modelos.OrigemUsuarioDTO OrigemUsuario { get; set; }
        public string UsuarioCadastro { get; set; } = string.Empty;
        public string CallbackUrl { get; set; } = string.Empty;
        [Newtonsoft.Json.JsonIgnore]
        public string UrlAcesso { get; set; } = string.Empty;
        [Newtonsoft.Json.JsonIgnore]
        public bool PossuiEnvioEmailIncluirUsuario { get; set; }
        public IXTEREN.Acesso.Modelos.GruposUsuarioDTO GruposUsuario { get; set; }
        public int TipoProduto { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public string TemplatePath { get; set; } = string.Empty;
        [Newtonsoft.Json.JsonIgnore]
        public string ImageContent { get; set; } = string.Empty;
        [Newtonsoft.Json.JsonIgnore]
        public string PasswordResetCode { get; set; } = string.Empty;
        /// <summary>
        /// Unlike the other strings, BaseUrl has no initialiser and starts null.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string BaseUrl { get; set; }
    }
}
