namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>
    /// Nullable-analysis attributes declared here because .NET Standard 2.0 does not provide them.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Parameter | System.AttributeTargets.Property)]
    public sealed class NotNullAttribute : System.Attribute
    {
        public NotNullAttribute() { }
    }
    [System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Parameter | System.AttributeTargets.Property)]
    public sealed class NotNullWhenAttribute : System.Attribute
    {
        public NotNullWhenAttribute() { }
    }
}
namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Lets init-only setters compile on .NET Standard 2.0, whose base library lacks this type.
    /// </summary>
    public sealed class IsExternalInit
    {
        public IsExternalInit() { }
    }
}
namespace IXTEREN.Acesso.Modelos
{
    public class ApiAcessoBaseResponse
    {
        public bool Sucesso { get; set; }
        /// <summary>
        /// Starts empty rather than null so callers can read the validation text without a null
        /// check when the call succeeds.
        /// </summary>
        public string Validacao { get; set; } = string.Empty;
    }
    public class ApiAcessoIncluirResponse : IXTEREN.Acesso.Modelos.ApiAcessoBaseResponse
    {
        /// <summary>
        /// Filled by IncluirUsuario with the code of the user it created.
        /// </summary>
        public int CodigoUsuario { get; set; }
    }
    public class ApiAcessoIncluirUsuarioRequest
    {
        public System.DateTime DataNascimento { get; set; }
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
        public IXTEREN.Acesso.Modelos.OrigemUsuarioDTO OrigemUsuario { get; set; }
        public string UsuarioCadastro { get; set; } = string.Empty;
        public string CallbackUrl { get; set; } = string.Empty;
        /// <summary>
        /// Json.NET skips every property marked JsonIgnore, so the access URL, e-mail flag,
        /// template path, image content, reset code and base URL stay on the caller's side and are
        /// never serialized into the request body.
        /// </summary>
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
        [Newtonsoft.Json.JsonIgnore]
        public string BaseUrl { get; set; }
    }
}
namespace IXTEREN.Acesso.Helpers
{
    public static class ConfigAmbienteHelper
    {
        /// <summary>
        /// Extension method over the environment configuration returning the web address configured
        /// for one product.
        /// </summary>
        public static string GetUrlProduto(this IXTEREN.Padrao.Interfaces.IConfigAmbiente configAmbiente, IXTEREN.Clientes.ProdutoIXTEREN produtoIXTEREN)
        {
            switch (produtoIXTEREN)
            {
                case IXTEREN.Clientes.ProdutoIXTEREN.FrontCartao:
                    // Each case prefers the newer Url* setting and falls back to the older URL_*
                    // one only when the newer is null; an empty string is not null and is returned
                    // as is.
                    return configAmbiente.UrlFrontCartao ?? configAmbiente.URL_FrontCartao;
                case IXTEREN.Clientes.ProdutoIXTEREN.FrontConsig:
                    return configAmbiente.UrlFrontConsig ?? configAmbiente.URL_FrontConsig;
                case IXTEREN.Clientes.ProdutoIXTEREN.FrontFgts:
                    return configAmbiente.UrlFrontFgts ?? configAmbiente.URL_FrontFGTS;
                case IXTEREN.Clientes.ProdutoIXTEREN.BackCartao:
                    return configAmbiente.UrlBackCartao ?? configAmbiente.URL_BackOfficeCartao;
                case IXTEREN.Clientes.ProdutoIXTEREN.BackConsig:
                    return configAmbiente.UrlBackConsig ?? configAmbiente.URL_BackOfficeConsig;
                case IXTEREN.Clientes.ProdutoIXTEREN.BackFgts:
                    return configAmbiente.UrlBackFgts ?? configAmbiente.URL_BackOfficeFGTS;
                case IXTEREN.Clientes.ProdutoIXTEREN.AppContabil:
                    return configAmbiente.UrlAppContabil ?? configAmbiente.URL_Contabil;
                // Acesso, Menu and the Ws* products have no fallback, so a null setting comes back
                // as null rather than an empty string.
                case IXTEREN.Clientes.ProdutoIXTEREN.Acesso:
                    return configAmbiente.UrlAcesso;
                case IXTEREN.Clientes.ProdutoIXTEREN.Menu:
                    return configAmbiente.UrlMenu;
                case IXTEREN.Clientes.ProdutoIXTEREN.ApiRela:
                    return configAmbiente.UrlApiRela ?? configAmbiente.URL_WebApiRela;
                case IXTEREN.Clientes.ProdutoIXTEREN.WsCartao:
                    return configAmbiente.UrlWsCartao;
                case IXTEREN.Clientes.ProdutoIXTEREN.WsConsig:
                    return configAmbiente.UrlWsConsig;
                // Comissoes has no newer setting and reads URL_Comissoes directly; the three
                // per-product commission cases below fall back to that same value.
                case IXTEREN.Clientes.ProdutoIXTEREN.Comissoes:
                    return configAmbiente.URL_Comissoes;
                case IXTEREN.Clientes.ProdutoIXTEREN.ComissoesCartao:
                    return configAmbiente.UrlComissoesCartao ?? configAmbiente.URL_Comissoes;
                case IXTEREN.Clientes.ProdutoIXTEREN.ComissoesConsig:
                    return configAmbiente.UrlComissoesConsig ?? configAmbiente.URL_Comissoes;
                case IXTEREN.Clientes.ProdutoIXTEREN.ComissoesFgts:
                    return configAmbiente.UrlComissoesFgts ?? configAmbiente.URL_Comissoes;
                case IXTEREN.Clientes.ProdutoIXTEREN.WsFgts:
                    return configAmbiente.UrlWsFgts;
                // Any product not listed, including values added to the enum later, yields an
                // empty string, so callers cannot use null alone to detect a missing address.
                default:
                    return string.Empty;
            }
        }
    }
}
namespace IXTEREN.Acesso.Interfaces
{
    public interface IUsuarioService
    {
        System.Threading.Tasks.Task<IXTEREN.Acesso.Modelos.ApiAcessoIncluirResponse> IncluirUsuario(IXTEREN.Acesso.Modelos.ApiAcessoIncluirUsuarioRequest request);
        IXTEREN.Acesso.Modelos.ApiAcessoBaseResponse AlterarSenha(IXTEREN.Acesso.Modelos.ApiAcessoAlterarSenhaRequest request);
        System.Collections.Generic.IEnumerable<IXTEREN.Acesso.DML.Usuario> ConsultarUsuariosLogin(string pLogin);
        /// <summary>
        /// Returns whether the login has access to more than one product; the products found come
        /// back through produtosLogin.
        /// </summary>
        bool IsManyProductsUser(string login, out System.Collections.Generic.List<IXTEREN.Acesso.DML.TiposAcesso.TipoProduto> produtosLogin);
        /// <summary>
        /// On false, mensagemValidacao carries the reason the token was rejected; usuario returns
        /// the user tied to the token.
        /// </summary>
        bool IsValidTokenResetPassword(string token, out string mensagemValidacao, out IXTEREN.Acesso.DML.Usuario usuario);
        IXTEREN.Acesso.Modelos.ConsultaUsuariosResponse ConsultarUsuariosProdutos(string pLogin);
        IXTEREN.Acesso.Modelos.MenuModel GetAvailableModules(IXTEREN.Acesso.Modelos.ConsultaUsuariosResponse usuarioLogado);
        System.Collections.Generic.IEnumerable<IXTEREN.Padrao.Interfaces.IRotina> RetornarRotinasUsuario(IXTEREN.Acesso.DML.TiposAcesso.TipoProduto pTipoProduto, IXTEREN.Acesso.DML.Usuario pGruposUsuarios);
    }
}
