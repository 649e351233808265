/*
 * Drives BoUsuario's password e-mail and token flow from end to end. CaixaSmtp saves e-mail
 * parameters for one product that point at the SMTP server started by ServidorSmtp, reads back the
 * .eml files that server writes, and extracts or rewrites the token in the link. Each test creates
 * a user with a random login, sends a mail or generates a token, then checks the message, the
 * token validation and the error texts. Preparar must run before any send, because it starts the
 * server and saves the settings the send reads.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using IXTEREN.Acesso.BLL;
using IXTEREN.Acesso.DML;
using IXTEREN.Stubs;
using MimeKit;
using Xunit;
using static IXTEREN.Acesso.DML.TiposAcesso;

namespace IXTEREN.Acesso.Tests
{
    /// <summary>The SMTP stand-in as the e-mail settings of one product, and what it received.</summary>
    internal static class CaixaSmtp
    {
        /// <summary>
        /// Every e-mail test uses this one product, so the parameters saved by Preparar are the
        /// ones the sends read.
        /// </summary>
        public const TipoProduto Produto = TipoProduto.CartaoConsignado;
        /// <summary>
        /// Tests treat this as the birth date of users created by NovoUsuario; a token built with a
        /// date one day later fails validation.
        /// </summary>
        public static readonly DateTime Nascimento = new DateTime(1990, 5, 1);
        /// <summary>
        /// Resolved from the test output folder, so the template file has to be present there.
        /// </summary>
        public static string Template => Path.Combine(AppContext.BaseDirectory, "Templates", "EmailSenha.html");

        public static void Preparar()
        {
            ServidorSmtp.Iniciar();
            // Salvar returns an empty string on success, so any other text becomes the failure
            // message the assert shows.
            Assert.Equal(string.Empty, new BoParametrosEmail(Produto).Salvar(new ParametrosEmail
            {
                NomeRemetente = "Acesso", EmailRemetente = "acesso@exemplo.com", ServidorSmtp = Configuracao.SmtpHost,
                PortaSmtp = Configuracao.SmtpPorta, UsuarioSmtp = Configuracao.SmtpUsuario, SenhaEmail = Configuracao.SmtpSenha
            }));
        }

        /// <summary>The one message received for the address, its HTML decoded.</summary>
        public static (string Assunto, string Html) Recebida(string email)
        {
            // Files are first filtered by raw text containing the address and only then parsed.
            // Single fails the test when zero or several messages went to that recipient, so every
            // test needs an address that no earlier run has used.
            var mensagem = Directory.GetFiles(Configuracao.SmtpPasta, "*.eml")
                .Where(f => File.ReadAllText(f).Contains(email)).Select(f => MimeMessage.Load(f))
                .Single(m => m.To.Mailboxes.Any(c => c.Address == email));
            // HtmlDecode undoes entities so the assertions can look for plain text and quotes.
            return (mensagem.Subject, WebUtility.HtmlDecode(mensagem.HtmlBody));
        }

        /// <summary>The token of the password link in the message's HTML.</summary>
        public static string TokenDoLink(string html) => Regex.Match(html, @"reset-password\?token=([^&""]+)").Groups[1].Value;

        /// <summary>The signed content of a password token.</summary>
        public static string Conteudo(string token)
        {
            var layout = new Token.LayoutToken();
            // The signature must verify; the layout passed by reference comes back with the
            // content in Mensagem.
            Assert.True(Token.Token.ValidarToken(token, ref layout, false));
            return layout.Mensagem;
        }

        /// <summary>The same token as if made that long ago.</summary>
        public static string Envelhecido(string token, TimeSpan idade)
        {
            // The content is pipe-separated. This helper treats index 4 as the issue time in UTC
            // ticks and passes the first field as the first argument when signing again.
            var partes = Conteudo(token).Split('|');
            // An age of 3 hours sets the ticks to now minus 3 hours, which ValidarToken reports as
            // expired, while an age of 1 hour still passes.
            partes[4] = (DateTime.UtcNow - idade).Ticks.ToString();
            // Signing again is needed because editing the content no longer matches the old
            // signature.
            var assinado = new Token.Token(partes[0], string.Join("|", partes), string.Empty);
            // GerarToken must succeed before TokenBase64 holds the new token.
            Assert.True(assinado.GerarToken());
            return assinado.TokenBase64;
        }

        /// <summary>The same content in Base64 with no signature, as anyone could build it.</summary>
        public static string SemAssinatura(string token) => Convert.ToBase64String(Encoding.UTF8.GetBytes(Conteudo(token)));
    }

    /// <summary>
    /// Tests in the Funcionalidades collection run one at a time, so the shared SMTP settings and
    /// the process-wide NLog configuration are not changed in the middle of a test.
    /// </summary>
    [Collection(nameof(Funcionalidades))]
    public class EmailSenhaTests
    {
        /// <summary>
        /// Every user is stored with this CPF; 11144477735 used below is a CPF that differs from
        /// it.
        /// </summary>
        private const string Cpf = "52998224725";

        private static (string Login, string Email) NovoUsuario()
        {
            var login = Dados.NovoLogin();
            // The e-mail is derived from the fresh login, so Recebida finds only this test's
            // message.
            var email = login.ToLower() + "@teste.com";
            Dados.IncluirUsuario(CaixaSmtp.Produto, login, Cpf, email: email);
            return (login, email);
        }

        [Fact]
        public async Task EnviarEmailInclusaoUsuario_EnviaOLinkDeDefinicaoDeSenhaQueValidaOToken()
        {
            CaixaSmtp.Preparar();
            var (login, email) = NovoUsuario();
            var bo = new BoUsuario(CaixaSmtp.Produto);

            // The trailing arguments are the link base, the callback address, the template path
            // and the logo address. The HTML must carry the logo and the callback URL-encoded as
            // callbackUrl.
            var (enviado, mensagem) = await bo.EnviarEmailInclusaoUsuario("Maria", CaixaSmtp.Nascimento, login, Cpf, email,
                "https://acesso.exemplo/", "https://portal.exemplo/volta", CaixaSmtp.Template, "https://acesso.exemplo/logo.png");
            var (assunto, html) = CaixaSmtp.Recebida(email);

            // The send's message is passed to the assert so that a failure shows why.
            Assert.True(enviado, mensagem);
            Assert.Equal("Definição de senha", assunto);
            Assert.Contains("Olá, Maria.", html);
            Assert.Contains($"<strong>{login}</strong>", html);
            Assert.Contains("<img src=\"https://acesso.exemplo/logo.png\"", html);
            Assert.Contains("&callbackUrl=https%3A%2F%2Fportal.exemplo%2Fvolta", html);
            // The token taken from the link must validate with no error, which ties the mail back
            // to ValidarToken.
            Assert.Equal(string.Empty, bo.ValidarToken(CaixaSmtp.TokenDoLink(html)).Item1);
        }

        [Fact]
        public async Task EnviarEmailRedefinicaoSenha_DadosCertosEnviamEDevolvemOCallback_DadosErradosDevolvemOErro()
        {
            CaixaSmtp.Preparar();
            var (login, email) = NovoUsuario();
            var bo = new BoUsuario(CaixaSmtp.Produto);
            // Captures NLog output in memory at Debug level; this replaces the global
            // configuration for the whole process.
            var memoria = new NLog.Targets.MemoryTarget("url") { Layout = "${message}" };
            NLog.Config.SimpleConfigurator.ConfigureForTargetLogging(memoria, NLog.LogLevel.Debug);

            var certo = await bo.EnviarEmailRedefinicaoSenha(bo.CriarModel(login, Cpf, CaixaSmtp.Nascimento, email, "Maria"),
                "https://acesso.exemplo", "https://portal.exemplo/volta", CaixaSmtp.Template, null);
            // Read before the failing sends below, so Recebida sees only the one mail that was
            // sent to this address.
            var (assunto, html) = CaixaSmtp.Recebida(email);
            // Same login and e-mail but a different CPF.
            var cpfErrado = await bo.EnviarEmailRedefinicaoSenha(bo.CriarModel(login, "11144477735", CaixaSmtp.Nascimento, email, "Maria"),
                "https://acesso.exemplo", "https://portal.exemplo/volta", CaixaSmtp.Template, null);
            // A login that was never created gives the not-found message.
            var desconhecido = await bo.EnviarEmailRedefinicaoSenha(bo.CriarModel(Dados.NovoLogin(), Cpf, CaixaSmtp.Nascimento, email, "Maria"),
                "https://acesso.exemplo", "https://portal.exemplo/volta", CaixaSmtp.Template, null);

            Assert.True(certo.Sucesso, certo.Mensagem);
            // On success, Url is the callback address with a body query parameter appended.
            Assert.StartsWith("https://portal.exemplo/volta?body=", certo.Url);
            Assert.Equal("Redefinição de senha", assunto);
            Assert.Equal(string.Empty, bo.ValidarToken(CaixaSmtp.TokenDoLink(html)).Item1);
            // A debug line holds the login and ends with the reset link carrying the fixed token
            // text the test expects, not the token sent in the mail.
            Assert.Contains(memoria.Logs, l => l.Contains(login) && l.EndsWith("https://acesso.exemplo/Account/reset-password?token=secret-token\""));
            Assert.False(cpfErrado.Sucesso);
            Assert.Contains("O cpf digitado é diferente do cadastrado para o usuário", cpfErrado.Mensagem);
            Assert.Equal("Usuário não localizado", desconhecido.Mensagem);
        }

        [Fact]
        public async Task EnviarEmailSenha_SemLinkSemTemplateOuSemConfiguracao_DevolveAMensagem()
        {
            // The model serves only for argument checks, so its user need not exist.
            var modelo = new BoUsuario(CaixaSmtp.Produto).CriarModel("X", Cpf, CaixaSmtp.Nascimento, "x@teste.com", "X");

            // Each call carries one fault: a blank link, an empty template path, then a product
            // with no saved e-mail settings. The returned string is the message.
            Assert.Equal("Link inválido", await new BoUsuario(CaixaSmtp.Produto).EnviarEmailSenha(modelo, " ", CaixaSmtp.Template));
            Assert.Equal("Caminho do template de e-mail inválido", await new BoUsuario(CaixaSmtp.Produto).EnviarEmailSenha(modelo, "https://a", ""));
            Assert.Equal("Configurações de envio de e-mail não encontradas.",
                await new BoUsuario(TipoProduto.NaoDefinido).EnviarEmailSenha(modelo, "https://a", CaixaSmtp.Template));
        }

        [Fact]
        public void ValidarToken_UsuarioCertoPassa_DadosErradosOuTokenVencidoNao()
        {
            var (login, email) = NovoUsuario();
            var bo = new BoUsuario(CaixaSmtp.Produto);
            // Local helper that builds a token from the given data for this login and returns only
            // the error text of validating it.
            string Validar(DateTime nascimento, string cpf, string mail) => bo.ValidarToken(bo.GerarTokenEsqueciMinhaSenha(nascimento, login, cpf, mail)).Item1;
            var token = bo.GerarTokenEsqueciMinhaSenha(CaixaSmtp.Nascimento, login, Cpf, email);

            // A URL-encoded token is still accepted.
            var (erro, usuario) = bo.ValidarToken(WebUtility.UrlEncode(token));
            Assert.Equal(string.Empty, erro);
            Assert.Equal(login, usuario.Login);
            // A token aged 1 hour passes and one aged 3 hours expires, so the limit lies between
            // the two.
            Assert.Equal(string.Empty, bo.ValidarToken(CaixaSmtp.Envelhecido(token, TimeSpan.FromHours(1))).Item1);
            Assert.Equal("Token expirado", bo.ValidarToken(CaixaSmtp.Envelhecido(token, TimeSpan.FromHours(3))).Item1);
            // Tokens built with a wrong birth date, CPF or e-mail are correctly signed, yet each
            // one gives its own message because its content differs from the stored user.
            Assert.Equal("Data de nascimento inválida", Validar(CaixaSmtp.Nascimento.AddDays(1), Cpf, email));
            Assert.Equal("Cpf inválido", Validar(CaixaSmtp.Nascimento, "11144477735", email));
            Assert.Equal("E-mail inválido", Validar(CaixaSmtp.Nascimento, Cpf, "outro@teste.com"));
            Assert.Equal("Token inválido", bo.ValidarToken("não é um token").Item1);
            // Content without a signature is refused, and the user part comes back null.
            Assert.Equal(("Token inválido", null), bo.ValidarToken(CaixaSmtp.SemAssinatura(token)));
        }

        [Fact]
        public void ValidarUsuarioEsqueciSenha_ConfereCpfEmailENascimento()
        {
            var (login, email) = NovoUsuario();
            var bo = new BoUsuario(CaixaSmtp.Produto);
            var usuario = bo.ConsultarUsuario_Login(login);

            // A formatted CPF and an e-mail with a leading space in upper case still match. The
            // out message serves as the assert's failure text.
            Assert.True(bo.ValidarUsuarioEsqueciSenha(bo.CriarModel(login, "529.982.247-25", CaixaSmtp.Nascimento, " " + email.ToUpper(), "Maria"), usuario, out var semErro), semErro);
            Assert.False(bo.ValidarUsuarioEsqueciSenha(bo.CriarModel(login, "11144477735", CaixaSmtp.Nascimento.AddDays(1), "outro@teste.com", "Maria"), usuario, out var erros));
            // All three wrong fields are reported, one per line.
            Assert.Equal(3, erros.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries).Length);
            // A null user returns the not-found text on its own.
            Assert.False(bo.ValidarUsuarioEsqueciSenha(bo.CriarModel(login, Cpf, CaixaSmtp.Nascimento, email, "Maria"), null, out var naoEncontrado));
            Assert.Equal("Usuário não encontrado", naoEncontrado);
        }
    }
}
