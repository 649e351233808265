/*
 * Builds a LoginService with its user and MFA services wired by hand, then checks authentication
 * and the redirect URLs it makes. Users come from Dados in one or two products. The URL test
 * passes settings that hold per-product URLs and validates the token taken from the result.
 */
using System;
using System.Linq;
using IXTEREN.Acesso.Services;
using IXTEREN.Clientes;
using IXTEREN.Padrao.Exceptions;
using IXTEREN.Padrao.Modelos;
using IXTEREN.Token;
using IXTEREN.Util.Tipos;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using WebAppAcesso.Services;
using Xunit;
using static IXTEREN.Acesso.DML.TiposAcesso;

namespace IXTEREN.Acesso.Tests
{
    public class LoginServiceTests
    {
        /// <summary>
        /// The same options instance feeds both LoginService and MultiFactorAuthService, and with
        /// no settings the environment is PRD. UsuarioService gets an empty service provider.
        /// </summary>
        private static ILoginService Servico(BaseAppSettings configuracao = null)
        {
            var opcoes = Options.Create(configuracao ?? new BaseAppSettings { Ambiente = "PRD" });
            return new LoginService(
                new UsuarioService(NullLogger<UsuarioService>.Instance, new ServiceCollection().BuildServiceProvider()),
                NullLogger<LoginService>.Instance, opcoes,
                new MultiFactorAuthService(opcoes, NullLogger<MultiFactorAuthService>.Instance));
        }

        [Fact]
        public void Authenticate_LoginEmDoisProdutos_DevolveALicencaInvalidaDeCadaProduto()
        {
            var login = Dados.NovoLogin();
            Dados.IncluirUsuario(TipoProduto.EmprestimoConsignado, login);
            Dados.IncluirUsuario(TipoProduto.CartaoConsignado, login);

            // A login present in two products is expected to yield no usable user and one error
            // per product. Each error starts with the invalid licence message.
            var resultado = Servico().Authenticate(login, Dados.SenhaValida.ToSecureString(), "127.0.0.1");

            Assert.Equal(login, resultado.Login);
            Assert.Empty(resultado.Usuarios);
            Assert.Equal(new[] { TipoProduto.EmprestimoConsignado, TipoProduto.CartaoConsignado }, resultado.ValidationErrors.Keys.OrderBy(p => p));
            Assert.All(resultado.ValidationErrors.Values, erro => Assert.StartsWith("Licença inválida!", erro));
        }

        [Fact]
        public void Authenticate_LoginDesconhecido_LancaNotFoundException()
        {
            // An unknown login throws rather than returning an empty result.
            Assert.Throws<NotFoundException>(() => Servico().Authenticate(Dados.NovoLogin(), Dados.SenhaValida.ToSecureString(), "127.0.0.1"));
        }

        [Fact]
        public void GeraUrlRedirecionamentoComToken_UrlDoProdutoOuDoMenuComToken_VaziaSemUrl()
        {
            var login = Dados.NovoLogin();
            var servico = Servico(new BaseAppSettings { UrlFrontCartao = "https://cartao.exemplo", UrlMenu = "https://menu.exemplo", UrlComissoesConsig = "https://comissoes.exemplo" });

            // Each product maps to its configured URL, followed by tokentp=bpotoken and a token
            // for the login.
            var url = servico.GeraUrlRedirecionamentoComToken(login, ProdutoIXTEREN.CARTAO);
            var layout = new LayoutToken();

            Assert.StartsWith("https://cartao.exemplo?tokentp=bpotoken&token=", url);
            // The token is the text after the last token=. It is unescaped before ValidarToken
            // fills layout with the user.
            Assert.True(Token.Token.ValidarToken(Uri.UnescapeDataString(url.Split("token=").Last()), ref layout, true));
            Assert.Equal(login, layout.Usuario);
            // Acesso uses the menu URL.
            Assert.StartsWith("https://menu.exemplo?tokentp=bpotoken&token=", servico.GeraUrlRedirecionamentoComToken(login, ProdutoIXTEREN.Acesso));
            Assert.StartsWith("https://comissoes.exemplo?", servico.GeraUrlRedirecionamentoComToken(login, ProdutoIXTEREN.COMISSÕES));
            // CONSIGNADO has no URL set in these settings, so the result is empty.
            Assert.Equal(string.Empty, servico.GeraUrlRedirecionamentoComToken(login, ProdutoIXTEREN.CONSIGNADO));
        }
    }
}
