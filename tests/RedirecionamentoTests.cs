/*
 * Tests helpers that need no database. It covers BoLogin's builders for login URLs, BoLogin's rule
 * for when a logged-in user must change the password, and BaseAppSettings.GetUrlProduto, which
 * maps each ProdutoIXTEREN to a configured URL with a fallback to an older setting. The URL tests
 * check joining with a slash and encoding the return address exactly once. The password rule is
 * checked as a table of first-access flag, expiry days and days since the last change.
 */
using System;
using System.Linq;
using IXTEREN.Acesso.BLL;
using IXTEREN.Acesso.DML;
using IXTEREN.Acesso.Helpers;
using IXTEREN.Clientes;
using IXTEREN.Padrao.Modelos;
using Xunit;

namespace IXTEREN.Acesso.Tests
{
    public class RedirecionamentoTests
    {
        [Theory]
        [InlineData("https://acesso.exemplo")]
        [InlineData("https://acesso.exemplo//")]
        public void GetUrlRedirecionamentoLoginAcesso_UneComUmaBarra(string urlAcesso)
        {
            // Trailing slashes on the base collapse into exactly one slash before "Account", and
            // the product is appended by its enum name.
            Assert.Equal("https://acesso.exemplo/Account/Login?produtoOrigem=Menu",
                BoLogin.GetUrlRedirecionamentoLoginAcesso(urlAcesso, ProdutoIXTEREN.Menu));
        }

        [Theory]
        [InlineData("https://menu.exemplo/home?a=1")]
        [InlineData("https%3a%2f%2fmenu.exemplo%2fhome%3fa%3d1")]
        public void GetUrlRedirecionamentoAcesso_CodificaOrigemUmaVezSo(string urlOrigem)
        {
            // A raw origin and one already encoded must give the same ending, so an encoded origin
            // is not encoded a second time.
            var url = BoLogin.GetUrlRedirecionamentoAcesso("https://acesso.exemplo/", urlOrigem);

            // Only the prefix and suffix are fixed; anything between them is not checked.
            Assert.StartsWith("https://acesso.exemplo/", url);
            Assert.EndsWith("/Account/Login?ReturnUrl=https%3a%2f%2fmenu.exemplo%2fhome%3fa%3d1", url);
        }

        /// <summary>
        /// Rows: the first-access flag with no recorded change requires a change. With no expiry
        /// and no flag, no change is required. An expiry of 30 with no change date requires a
        /// change, as do 31 days. Exactly 30 days does not, so the limit must be exceeded. Once a
        /// change is recorded, the flag alone no longer requires one, even 400 days later.
        /// </summary>
        [Theory]
        [InlineData(true, null, null, true)]
        [InlineData(false, null, null, false)]
        [InlineData(false, 30, null, true)]
        [InlineData(false, 30, 31, true)]
        [InlineData(false, 30, 30, false)]
        [InlineData(true, null, 400, false)]
        public void UsuarioLogadoExigeAlteracaoSenha_PorPrimeiroAcessoOuExpiracao(bool expiraPrimeiroAcesso, int? diasExpiracao,
            int? diasDesdeAlteracao, bool exige)
        {
            // The date is taken relative to today, so the day count is exact whenever the test
            // runs.
            var usuario = new Usuario { UltimaAlteracaoSenha = diasDesdeAlteracao.HasValue ? DateTime.Today.AddDays(-diasDesdeAlteracao.Value) : null };
            var parametros = new ParametrosAcesso { ExpiraSenhaPrimeiroAcesso = expiraPrimeiroAcesso, DiasExpiracaoSenha = diasExpiracao };

            Assert.Equal(exige, BoLogin.UsuarioLogadoExigeAlteracaoSenha(usuario, parametros));
        }

        [Fact]
        public void UsuarioLogadoExigeAlteracaoSenha_SemUsuarioOuParametrosNaoExige()
        {
            var parametros = new ParametrosAcesso { ExpiraSenhaPrimeiroAcesso = true };
            // A null user or null parameters give false, even with the first-access flag set.
            Assert.False(BoLogin.UsuarioLogadoExigeAlteracaoSenha(null, parametros));
            Assert.False(BoLogin.UsuarioLogadoExigeAlteracaoSenha(new Usuario(), null));
        }

        /// <summary>Each setting holds its own name, so the result tells which one was read.</summary>
        private static BaseAppSettings ConfiguracaoComNomes()
        {
            // Only string properties are filled, each with its own name.
            var config = new BaseAppSettings();
            foreach (var p in typeof(BaseAppSettings).GetProperties().Where(p => p.PropertyType == typeof(string)))
                p.SetValue(config, p.Name);
            return config;
        }

        /// <summary>
        /// Each row gives the property read first and the older one used when the first is null.
        /// Null means there is no fallback. For Comissoes, the first property read is
        /// URL_Comissoes.
        /// </summary>
        [Theory]
        [InlineData(ProdutoIXTEREN.FrontCartao, "UrlFrontCartao", "URL_FrontCartao")]
        [InlineData(ProdutoIXTEREN.FrontConsig, "UrlFrontConsig", "URL_FrontConsig")]
        [InlineData(ProdutoIXTEREN.FrontFgts, "UrlFrontFgts", "URL_FrontFGTS")]
        [InlineData(ProdutoIXTEREN.BackCartao, "UrlBackCartao", "URL_BackOfficeCartao")]
        [InlineData(ProdutoIXTEREN.BackConsig, "UrlBackConsig", "URL_BackOfficeConsig")]
        [InlineData(ProdutoIXTEREN.BackFgts, "UrlBackFgts", "URL_BackOfficeFGTS")]
        [InlineData(ProdutoIXTEREN.AppContabil, "UrlAppContabil", "URL_Contabil")]
        [InlineData(ProdutoIXTEREN.Acesso, "UrlAcesso", null)]
        [InlineData(ProdutoIXTEREN.Menu, "UrlMenu", null)]
        [InlineData(ProdutoIXTEREN.ApiRela, "UrlApiRela", "URL_WebApiRela")]
        [InlineData(ProdutoIXTEREN.WsCartao, "UrlWsCartao", null)]
        [InlineData(ProdutoIXTEREN.WsConsig, "UrlWsConsig", null)]
        [InlineData(ProdutoIXTEREN.WsFgts, "UrlWsFgts", null)]
        [InlineData(ProdutoIXTEREN.Comissoes, "URL_Comissoes", null)]
        [InlineData(ProdutoIXTEREN.ComissoesCartao, "UrlComissoesCartao", "URL_Comissoes")]
        [InlineData(ProdutoIXTEREN.ComissoesConsig, "UrlComissoesConsig", "URL_Comissoes")]
        [InlineData(ProdutoIXTEREN.ComissoesFgts, "UrlComissoesFgts", "URL_Comissoes")]
        public void GetUrlProduto_LeAConfiguracaoNovaEDepoisAAntiga(ProdutoIXTEREN produto, string nova, string antiga)
        {
            var config = ConfiguracaoComNomes();
            Assert.Equal(nova, config.GetUrlProduto(produto));

            // Clearing the first property by reflection exposes the fallback. With no fallback,
            // the result is null.
            typeof(BaseAppSettings).GetProperty(nova).SetValue(config, null);
            Assert.Equal(antiga, config.GetUrlProduto(produto));
        }

        [Fact]
        public void GetUrlProduto_VazioNaoCaiNaAntigaEProdutoNaoListadoDaVazio()
        {
            var config = ConfiguracaoComNomes();
            // An empty string counts as set, so it is returned instead of falling back to
            // URL_FrontCartao.
            config.UrlFrontCartao = string.Empty;

            Assert.Equal(string.Empty, config.GetUrlProduto(ProdutoIXTEREN.FrontCartao));
            // An enum value outside the mapping gives an empty string, not null.
            Assert.Equal(string.Empty, config.GetUrlProduto((ProdutoIXTEREN)99));
        }
    }
}
