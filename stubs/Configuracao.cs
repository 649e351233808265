// Stand-in settings: the one place every stand-in in stubs/ reads its settings from.
// Each value comes from an environment variable; the defaults point at this machine (127.0.0.1).
using System;

namespace IXTEREN.Stubs
{
    public static class Configuracao
    {
        public static string Ler(string nome, string padrao)
        {
            var valor = Environment.GetEnvironmentVariable(nome);
            return string.IsNullOrEmpty(valor) ? padrao : valor;
        }

        public static string DbHost => Ler("IXTEREN_DB_HOST", "127.0.0.1");
        public static string DbPort => Ler("IXTEREN_DB_PORT", "3306");
        public static string DbUser => Ler("IXTEREN_DB_USER", "acesso");
        public static string DbPassword => Ler("IXTEREN_DB_PASSWORD", "acesso");
        /// <summary>Key of the 3DES password encryption (IXTEREN.Util).</summary>
        public static string Chave3DES => Ler("IXTEREN_CHAVE_3DES", "chave-3des-desenvolvimento");
        /// <summary>Key that signs the SSO tokens and JWTs (IXTEREN.Token).</summary>
        public static string ChaveToken => Ler("IXTEREN_CHAVE_TOKEN", "chave-token-desenvolvimento-0123456789abcdef");
        /// <summary>The client (IXTEREN.Clientes.Sigla.Clientes member name).</summary>
        public static string Cliente => Ler("IXTEREN_CLIENTE", "Demonstracao");
        /// <summary>The client's licence text; empty when unset.</summary>
        public static string Licenca => Ler("IXTEREN_LICENCA", string.Empty);
        /// <summary>Address and port of the SMTP stand-in (ServidorSmtp).</summary>
        public static string SmtpHost => Ler("IXTEREN_SMTP_HOST", "127.0.0.1");
        public static int SmtpPorta => int.Parse(Ler("IXTEREN_SMTP_PORT", "2525"));
        /// <summary>The only user and password the SMTP stand-in accepts.</summary>
        public static string SmtpUsuario => Ler("IXTEREN_SMTP_USER", "acesso");
        public static string SmtpSenha => Ler("IXTEREN_SMTP_PASSWORD", "acesso");
        /// <summary>Folder where the SMTP stand-in writes each message it receives (.eml).</summary>
        public static string SmtpPasta => Ler("IXTEREN_SMTP_DIR", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ixteren-smtp"));
    }
}
