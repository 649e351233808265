/*
 * Tests three areas against the database: BoRotinas loading a system's routine tree from a
 * site-map XML or from a list, BoLogin's ValidarUsuario overloads, and BoLogin's SSO links whose
 * tokens ValidarTokenIxteren reads back. Routine tests use a fresh system name and read rows back
 * through Linhas, which flattens each routine to level, name, description and menu description.
 * Login tests create a user with the Dados helper. For a known user, every overload is expected to
 * fail with the licence message; an unknown login fails earlier with "Usuário inválido!".
 */
using System;
using System.Linq;
using System.Xml;
using IXTEREN.Acesso.BLL;
using IXTEREN.Acesso.DML;
using IXTEREN.Clientes;
using IXTEREN.Padrao.Exceptions;
using IXTEREN.Padrao.Modelos;
using IXTEREN.Util.Tipos;
using Xunit;
using static IXTEREN.Acesso.DML.TiposAcesso;
using PadraoRotina = IXTEREN.Padrao.DML.Rotina;
using PadraoRotinas = IXTEREN.Padrao.DML.Rotinas;

namespace IXTEREN.Acesso.Tests
{
    public class RotinasTests
    {
        private static readonly BoRotinas Rotinas = new BoRotinas(TipoProduto.FinanciamentoVeiculos);

        /// <summary>
        /// "S" plus 12 uppercase hex characters, so each test writes under a system name of its
        /// own.
        /// </summary>
        private static string NovoSistema() => "S" + Guid.NewGuid().ToString("N").Substring(0, 12).ToUpper();

        /// <summary>
        /// Assertions compare whole sequences, so the order returned by ConsultarRotinasSistema is
        /// part of what is checked.
        /// </summary>
        private static string[] Linhas(string sistema) => Rotinas.ConsultarRotinasSistema(sistema)
            .Select(r => $"{r.Nivel}|{r.NomeRotina}|{r.DescricaoRotina}|{r.DescricaoMenu}").ToArray();

        /// <summary>
        /// The menu description is set equal to the routine description, which is why expected
        /// lines repeat the text.
        /// </summary>
        private static PadraoRotina Rotina(string sistema, string nome, string descricao, string nivel) =>
            new PadraoRotina { NomeSistema = sistema, NomeRotina = nome, DescricaoRotina = descricao, DescricaoMenu = descricao, Nivel = nivel };

        [Fact]
        public void IncluirRotinasSiteMapDoXmlDaNivelAosNosMantidos()
        {
            var sistema = NovoSistema();
            // Twelve leaves under Relatorios push the child index past 9, which shows how indexes
            // 10 and 11 are written.
            var relatorios = string.Concat(Enumerable.Range(0, 12).Select(i => $"<siteMapNode title='R{i}' roles='{sistema}|R{i}'/>"));
            var xml = new XmlDocument();
            // The tree mixes nodes that are kept with nodes that are dropped: an XML comment, a
            // "-" title together with its child, a node without a title, and a "*" role. Grupos
            // uses "_" rather than "|" between system and routine name.
            xml.LoadXml($@"<?xml version='1.0' encoding='utf-8'?>
<siteMap><siteMapNode title='Inicio'>
  <siteMapNode title='Cadastros' description='Cadastros gerais'>
    <!-- comentario -->
    <siteMapNode title='Usuarios' roles='{sistema}|USUARIO' description='Cadastro de usuarios'/>
    <siteMapNode title='-' roles='{sistema}|OCULTA'><siteMapNode title='Sob oculta' roles='{sistema}|SOB'/></siteMapNode>
    <siteMapNode roles='{sistema}|SEMTITULO'/>
    <siteMapNode title='Grupos' roles='{sistema}_GRUPO'/>
    <siteMapNode title='Todos' roles='*'><siteMapNode title='Filho' roles='{sistema}|FILHO'/></siteMapNode>
  </siteMapNode>
  <siteMapNode title='Relatorios'>{relatorios}</siteMapNode>
</siteMapNode></siteMap>");

            Rotinas.IncluirRotinasSiteMap(sistema, xml);

            // The root becomes an empty row. Top-level menus get levels "0" and "1", and their
            // menu description is prefixed with their one-based position ("1_", "2_"). Routine
            // names are taken from the roles. Grupos gets "01" because dropped nodes take no
            // index. The "*" node has no row, but its child survives as "010". Child indexes run 0
            // to 9 and then letters, so R10 is "1A" and R11 is "1B". Without a description, the
            // title is used.
            var esperado = new[]
            {
                "|||", "0||Cadastros|1_Cadastros gerais", "00|USUARIO|Usuarios|Cadastro de usuarios", "01|GRUPO|Grupos|Grupos",
                "010|FILHO|Filho|Filho", "1||Relatorios|2_Relatorios"
            }.Concat(Enumerable.Range(0, 12).Select(i => $"1{(i > 9 ? (char)('A' + i - 10) : (char)('0' + i))}|R{i}|R{i}|R{i}"));
            Assert.Equal(esperado, Linhas(sistema));
        }

        [Fact]
        public void IncluirRotinasSiteMapDaListaSubstituiAsRotinasDoSistema()
        {
            var sistema = NovoSistema();
            var outro = NovoSistema();
            Rotinas.IncluirRotinasSiteMap(outro, new PadraoRotinas { Rotina(outro, "X", "Outro", "0") });
            Rotinas.IncluirRotinasSiteMap(sistema, new PadraoRotinas { Rotina(sistema, "", "Menu", "0"), Rotina(sistema, "A", "Rotina A", "00") });

            // Loading a list replaces all of the system's routines: the earlier "" and "A" rows
            // are gone.
            Rotinas.IncluirRotinasSiteMap(sistema, new PadraoRotinas { Rotina(sistema, "B", "Rotina B", "0") });
            Assert.Equal(new[] { "0|B|Rotina B|Rotina B" }, Linhas(sistema));

            // A null list leaves the rows untouched, whereas the empty list at 394 removes them
            // all.
            Rotinas.IncluirRotinasSiteMap(sistema, (PadraoRotinas)null);
            Assert.Equal(new[] { "0|B|Rotina B|Rotina B" }, Linhas(sistema));

            Rotinas.IncluirRotinasSiteMap(sistema, new PadraoRotinas());
            Assert.Empty(Linhas(sistema));
            Assert.Equal(new[] { "0|X|Outro|Outro" }, Linhas(outro));
        }

        [Fact]
        public void IncluirRotinasFuncionalidadesSubstituiSoAsRotinasDaFuncionalidade()
        {
            var sistema = NovoSistema();
            Rotinas.IncluirRotinasSiteMap(sistema, new PadraoRotinas
            {
                Rotina(sistema, "", "Cadastros", "0"), Rotina(sistema, "USU", "Usuarios", "00"),
                Rotina(sistema, "", "Relatorios", "1"), Rotina(sistema, "REL", "Relatorio", "10")
            });
            var cadastros = new PadraoRotinas { Rotina(sistema, "", "Cadastros", "0"), Rotina(sistema, "GRP", "Grupos", "00") };

            // Only the branch the list describes is replaced: USU gives way to GRP while
            // Relatorios stays. Calling twice adds no duplicates.
            Rotinas.IncluirRotinasFuncionalidades(sistema, cadastros);
            Rotinas.IncluirRotinasFuncionalidades(sistema, cadastros);

            // The kept Relatorios rows come before the rewritten Cadastros rows.
            Assert.Equal(new[] { "1||Relatorios|Relatorios", "10|REL|Relatorio|Relatorio", "0||Cadastros|Cadastros", "00|GRP|Grupos|Grupos" },
                Linhas(sistema));
        }
    }

    public class LoginTests
    {
        /// <summary>
        /// Matched as exact text.
        /// </summary>
        private const string LicencaInvalida = "Licença inválida! Entre em contato com o administrador do sistema.";
        private const TipoProduto Produto = TipoProduto.EmprestimoConsignado;

        [Fact]
        public void ValidarUsuarioTerminaNaLicencaEmTodasAsFormas()
        {
            var login = Dados.NovoLogin();
            Dados.IncluirUsuario(Produto, login);
            // The user is read back so that the overloads taking a Usuario object can be tested
            // beside those taking a login.
            var usuario = new BoUsuario(Produto).ConsultarUsuario_Login(login);
            var bo = new BoLogin(Produto);
            var senha = Dados.SenhaValida.ToSecureString();
            var nascimento = new DateTime(1990, 5, 1);
            string erro;

            // The six overloads take a login or a Usuario, each with a number and a birth date,
            // with no credential, or with a password. The login forms still return the user
            // through the out parameter when validation fails.
            Assert.False(bo.ValidarUsuario("10.0.0.1", login, "52998224725", nascimento, "WEB", out Usuario u1, out erro));
            Assert.Equal((LicencaInvalida, login), (erro, u1.Login));
            Assert.False(bo.ValidarUsuario("10.0.0.1", login, "WEB", out Usuario u2, out erro));
            Assert.Equal((LicencaInvalida, login), (erro, u2.Login));
            Assert.False(bo.ValidarUsuario("10.0.0.1", login, senha, "WEB", out Usuario u3, out erro));
            Assert.Equal((LicencaInvalida, login), (erro, u3.Login));
            Assert.False(bo.ValidarUsuario("10.0.0.1", usuario, "52998224725", nascimento, "WEB", out erro));
            Assert.Equal(LicencaInvalida, erro);
            Assert.False(bo.ValidarUsuario("10.0.0.1", usuario, "WEB", out erro));
            Assert.Equal(LicencaInvalida, erro);
            Assert.False(bo.ValidarUsuario("10.0.0.1", usuario, senha, "WEB", out erro));
            Assert.Equal(LicencaInvalida, erro);
        }

        [Fact]
        public void ValidarUsuarioComLoginDesconhecidoDaUsuarioInvalido()
        {
            var login = Dados.NovoLogin();
            var bo = new BoLogin(Produto);
            string erro;

            Assert.False(bo.ValidarUsuario("10.0.0.1", login, "52998224725", DateTime.Today, "WEB", out Usuario u1, out erro));
            // An unknown login leaves the out user null in every form.
            Assert.Equal(("Usuário inválido!", null), (erro, u1));
            Assert.False(bo.ValidarUsuario("10.0.0.1", login, "WEB", out Usuario u2, out erro));
            Assert.Equal(("Usuário inválido!", null), (erro, u2));
            Assert.False(bo.ValidarUsuario("10.0.0.1", login, "x".ToSecureString(), "WEB", out Usuario u3, out erro));
            Assert.Equal(("Usuário inválido!", null), (erro, u3));
        }
    }

    public class SsoTests
    {
        private static readonly BaseAppSettings Config = new BaseAppSettings
        {
            UrlFrontConsig = "https://consig.exemplo/", UrlMenu = "https://menu.exemplo", UrlComissoesCartao = "https://cmss.exemplo"
        };

        /// <summary>
        /// Takes the text between "&amp;token=" (7 characters) and the next "&amp;", or the end of
        /// the URL.
        /// </summary>
        private static string Token(string url) => url.Substring(url.IndexOf("&token=") + 7).Split('&')[0];

        [Fact]
        public void GeraUrlRedirecionamentoSsoLevaTokenQueValidarTokenIxterenLe()
        {
            var login = Dados.NovoLogin();
            var bo = new BoLogin(TipoProduto.EmprestimoConsignado);

            var url = bo.GeraUrlRedirecionamentoSso(login, "https://destino.exemplo/x");
            // The token read back gives the login that created it.
            bo.ValidarTokenIxteren(Token(url), out var usuario);

            Assert.StartsWith("https://destino.exemplo/x?tokentp=bpotoken&token=", url);
            Assert.Equal(login, usuario);
            // Arbitrary bytes throw MsgWarningException instead of returning quietly.
            Assert.Throws<MsgWarningException>(() => bo.ValidarTokenIxteren(Convert.ToBase64String(new byte[] { 1, 2, 3 }), out _));
        }

        [Fact]
        public void GeraUrlRedirecionamentoComTokenUsaAUrlDoProdutoESessao()
        {
            var login = Dados.NovoLogin();
            // Product addresses are looked up in Config, so without it (503) there is none and the
            // result is empty.
            var bo = new BoLogin(TipoProduto.EmprestimoConsignado, Config);
            var sid = Guid.NewGuid();

            var comSessao = bo.GeraUrlRedirecionamentoComToken(login, ProdutoIXTEREN.Consignado, sid, 3);
            bo.ValidarTokenIxteren(Token(comSessao), out var usuario);

            Assert.Equal(login, usuario);
            // The configured trailing slash is kept, and the query starts right after it.
            Assert.StartsWith("https://consig.exemplo/?tokentp=bpotoken&token=", comSessao);
            // With a session id and version, both are appended after the token, with the id in D
            // format.
            Assert.EndsWith($"&ixteren_sid={sid:D}&ixteren_sver=3", comSessao);
            // Session parameters are left out when the version is null, the id is empty, or
            // neither is given.
            Assert.DoesNotContain("ixteren_sid", bo.GeraUrlRedirecionamentoComToken(login, ProdutoIXTEREN.Consignado, sid, null));
            Assert.DoesNotContain("ixteren_sid", bo.GeraUrlRedirecionamentoComToken(login, ProdutoIXTEREN.Consignado, Guid.Empty, 3));
            Assert.DoesNotContain("ixteren_sid", bo.GeraUrlRedirecionamentoComToken(login, ProdutoIXTEREN.Consignado));
            Assert.Equal(string.Empty, new BoLogin(TipoProduto.EmprestimoConsignado).GeraUrlRedirecionamentoComToken(login, ProdutoIXTEREN.Consignado));
            Assert.StartsWith("https://menu.exemplo?tokentp=bpotoken&token=", bo.GeraUrlRedirecionamentoComToken(login, ProdutoIXTEREN.Menu));
            // Comissoes is expected to take UrlComissoesCartao's address.
            Assert.StartsWith("https://cmss.exemplo?tokentp=bpotoken&token=", bo.GeraUrlRedirecionamentoComToken(login, ProdutoIXTEREN.Comissoes));
            // Cartao resolves to no address in this configuration, and gives an empty string
            // rather than a bare token.
            Assert.Equal(string.Empty, bo.GeraUrlRedirecionamentoComToken(login, ProdutoIXTEREN.Cartao));
            // The string overload uses the given URL directly as the base.
            Assert.StartsWith("https://volta.exemplo?tokentp=bpotoken&token=", bo.GeraUrlRedirecionamentoComToken(login, "https://volta.exemplo"));
        }
    }
}
