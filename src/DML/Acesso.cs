using System;
using System.Collections.Generic;

namespace IXTEREN.Acesso.DML
{
    /// <summary>
    /// An IP address (or the pattern '*.*.*.*') allowed to sign in.
    /// </summary>
    public class IPAcesso
    {
        public int ID { get; set; }
        public string IP { get; set; }
        public string Descricao { get; set; }
    }

    public class IPsAcesso : List<IPAcesso>
    {
    }

    /// <summary>
    /// The active session of a login, with the version that moves on each time it is replaced.
    /// </summary>
    public class SessaoAcessoAtiva
    {
        public string Login { get; set; }
        public Guid SessaoId { get; set; }
        public int VersaoSessao { get; set; }
        public bool MfaValidado { get; set; }
        public DateTime DataCriacao { get; set; }
        public DateTime DataAtualizacao { get; set; }
        public DateTime ExpiraEm { get; set; }
        public bool SubstituiuSessaoAnterior { get; set; }
        public bool Revogada { get; set; }
        public string MotivoRevogacao { get; set; }
    }

    public class Sistema
    {
        public int CodigoSistema { get; set; }
        public string NomeSistema { get; set; }
        public string DescricaoSistema { get; set; }
    }

    public class Sistemas : List<Sistema>
    {
    }

    /// <summary>
    /// One entry of a user's transaction statement.
    /// </summary>
    public class ExtratoTransacao
    {
        public int ID { get; set; }
        public string IP { get; set; }
        public int CodigoUsuario { get; set; }
        public DateTime DataEHora { get; set; }
        public TiposAcesso.RotinaTransacao Rotina { get; set; }
    }

    /// <summary>
    /// What a user gives to define or reset the password.
    /// </summary>
    public class DefineSenhaModel
    {
        public string Usuario { get; set; }
        public string Nome { get; set; }
        public string Cpf { get; set; }
        public DateTime DataNascimento { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// True for a reset (forgotten password), false for the first definition.
        /// </summary>
        public bool Esqueceu { get; set; } = true;
    }

    /// <summary>
    /// The answer to a password reset request: the error, or the callback URL to follow.
    /// </summary>
    public class ForgotPasswordResult
    {
        public bool Sucesso { get; private set; }
        public string Mensagem { get; private set; }
        public string Url { get; private set; }

        public static ForgotPasswordResult ResultError(string mensagem)
        {
            return new ForgotPasswordResult { Sucesso = false, Mensagem = mensagem };
        }

        public static ForgotPasswordResult ResultSucess(string url)
        {
            return new ForgotPasswordResult { Sucesso = true, Url = url };
        }
    }

    public class MailSettings
    {
        public string SenderName { get; set; }
        public string SenderEmail { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Server { get; set; }
        public int Port { get; set; }
    }

    /// <summary>
    /// Feature switches of the installation.
    /// </summary>
    public static class Funcionalidades
    {
        public static bool PossuiMFA { get; set; } = true;

        public static bool PossuiPoliticaSenhaForte { get; set; } = true;

        /// <summary>
        /// When on, new users get an e-mail to define their password instead of one given at
        /// creation.
        /// </summary>
        public static bool EnvioEmailCriacaoUsuario { get; set; }

        public static bool PossuiEnvioEmailCriacaoUsuario()
        {
            return EnvioEmailCriacaoUsuario;
        }
    }
}
