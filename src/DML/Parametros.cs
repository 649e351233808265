using System.Collections.Generic;
using IXTEREN.Acesso.DML.Interfaces;
using IXTEREN.Acesso.Interfaces;

namespace IXTEREN.Acesso.DML
{
    /// <summary>
    /// Access settings of a product; without a stored row these defaults apply.
    /// </summary>
    public class ParametrosAcesso : IParametrosAcesso
    {
        /// <summary>
        /// Longest password accepted.
        /// </summary>
        public const int TamanhoMaximoSenha = 20;

        public int? QuantidadeDiasInativacaoUsuario { get; set; }
        public int? DiasExpiracaoSenha { get; set; }
        public bool ExpiraSenhaPrimeiroAcesso { get; set; }
        public int QuantidadeDeTentativasFalhas { get; set; } = 5;
        public int? QuantidadeDeSenhasAnterioresAValidar { get; set; }
    }

    /// <summary>
    /// SMTP settings used to send the password e-mails.
    /// </summary>
    public class ParametrosEmail
    {
        public int CodigoEmpregador { get; set; }
        public string NomeRemetente { get; set; }
        public string EmailRemetente { get; set; }
        public string SenhaEmail { get; set; }
        public string ServidorSmtp { get; set; }
        public string UsuarioSmtp { get; set; }
        public int PortaSmtp { get; set; }
        /// <summary>
        /// A MailKit SecureSocketOptions value.
        /// </summary>
        public int TipoSeguranca { get; set; }
    }

    public class ParametroRotina : IParametroRotina
    {
        public string NomeRotina { get; set; }
        public int NumeroSequencial { get; set; }
        public string NomeParametro { get; set; }
        public string DescricaoParametro { get; set; }
        public string Conteudo { get; set; }
        public IXTEREN.Util.DML.TiposSistema Sistema { get; set; }
    }

    /// <summary>
    /// The parameters of one routine.
    /// </summary>
    public class ParametrosRotina : List<IParametroRotina>
    {
        public ParametrosRotina(IEnumerable<IParametroRotina> parametros) : base(parametros) { }
    }

    public class ParametroJson : IParametroJson
    {
        public ParametroJson(string nomeRotina, string base64Json)
        {
            NomeRotina = nomeRotina;
            Base64Json = base64Json;
        }

        public string NomeRotina { get; }
        public string Base64Json { get; }
    }

    /// <summary>
    /// The JSON parameters of one routine.
    /// </summary>
    public class ParametrosJson : List<IParametroJson>
    {
        public ParametrosJson(IEnumerable<IParametroJson> parametros) : base(parametros) { }
    }

    /// <summary>
    /// One parameter of a routine request.
    /// </summary>
    public class Parametro
    {
    }
}
