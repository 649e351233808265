/*
 * Tests storing ParametrosAcesso and the password-history rule it drives. The test reads the
 * defaults, writes settings for the product, then changes a fresh user's password through
 * AlterarSenha and AlterarUsuario. A password among the last two is refused and the stored one is
 * kept. The settings are then rewritten without a history count.
 */
using IXTEREN.Acesso.BLL;
using IXTEREN.Acesso.DML;
using IXTEREN.Acesso.Services;
using IXTEREN.Padrao.Exceptions;
using IXTEREN.Util.Tipos;
using Xunit;
using static IXTEREN.Acesso.DML.TiposAcesso;

namespace IXTEREN.Acesso.Tests
{
    /// <summary>
    /// The access settings are one row per database: only this class writes them, on the vehicle
    /// product's database; the central database keeps no row.
    /// </summary>
    public class SenhaTests
    {
        private const TipoProduto Produto = TipoProduto.FinanciamentoVeiculos;

        [Fact]
        public void ParametrosAcessoEHistoricoDeSenhas()
        {
            // With no row, only the failed-attempts limit has a value, 5; everything else is null
            // or false.
            var padrao = ((IBoParametrosAcesso)new BoParametrosAcesso(TipoProduto.NaoDefinido)).Consultar();
            Assert.Equal((null, null, false, 5, null), (padrao.QuantidadeDiasInativacaoUsuario, padrao.DiasExpiracaoSenha,
                padrao.ExpiraSenhaPrimeiroAcesso, padrao.QuantidadeDeTentativasFalhas, padrao.QuantidadeDeSenhasAnterioresAValidar));

            IBoParametrosAcesso parametros = new BoParametrosAcesso(Produto);
            parametros.Atualizar(new ParametrosAcesso { DiasExpiracaoSenha = 30, ExpiraSenhaPrimeiroAcesso = true, QuantidadeDeTentativasFalhas = 3, QuantidadeDeSenhasAnterioresAValidar = 2 });
            var lidos = parametros.Consultar();
            // The inactivation days were not set, so they come back null.
            Assert.Equal((null, 30, true, 3, 2), (lidos.QuantidadeDiasInativacaoUsuario, lidos.DiasExpiracaoSenha,
                lidos.ExpiraSenhaPrimeiroAcesso, lidos.QuantidadeDeTentativasFalhas, lidos.QuantidadeDeSenhasAnterioresAValidar));
            // The stored count reaches the rule text shown to users.
            Assert.Contains("ser diferente das últimas 2 senhas cadastradas anteriormente.", PasswordService.GetPasswordRules(lidos));

            var login = Dados.NovoLogin();
            Dados.IncluirUsuario(Produto, login);
            var bo = new BoUsuario(Produto);
            // The user starts with Dados.SenhaValida. After this change, the last two passwords
            // are that one and "Segunda@Senha1", so going back at 548 is refused.
            bo.AlterarSenha(login, "Segunda@Senha1".ToSecureString(), "127.0.0.1");
            var erro = Assert.Throws<MsgWarningException>(() => bo.AlterarSenha(login, Dados.SenhaValida.ToSecureString(), "127.0.0.1"));
            Assert.Contains("últimas 2", erro.Message);
            // The third password repeats neither, so it is accepted.
            bo.AlterarSenha(login, "Terceira@Senha1".ToSecureString(), "127.0.0.1");
            var usuario = bo.ConsultarUsuario_Login(login);
            // The password is read back as plain text, matching what was set.
            Assert.Equal("Terceira@Senha1", usuario.Senha);
            // AlterarUsuario applies the same check. "Segunda@Senha1" is still among the last two
            // (Terceira, Segunda).
            erro = Assert.Throws<MsgWarningException>(() => bo.AlterarUsuario(usuario.CodigoUsuario, login, "Segunda@Senha1".ToSecureString(),
                usuario.NomeUsuario, usuario.DataNascimento, usuario.TipoUsuario, usuario.PerfilUsuario, new GruposUsuario(), usuario.TipoAcessoUsuario,
                usuario.Email, 0, false, false, "", false, "ADMIN", new OrigemUsuario(), false, "127.0.0.1"));
            Assert.Contains("últimas 2", erro.Message);
            // The refused update leaves the stored password unchanged.
            Assert.Equal("Terceira@Senha1", bo.ConsultarUsuario_Login(login).Senha);

            // An unset history setting is stored as null and read back as null, so no history rule is listed.
            parametros.Atualizar(new ParametrosAcesso { QuantidadeDeTentativasFalhas = 6 });
            var semHistorico = parametros.Consultar();
            Assert.Null(semHistorico.QuantidadeDeSenhasAnterioresAValidar);
            Assert.DoesNotContain(PasswordService.GetPasswordRules(semHistorico), regra => regra.Contains("últimas"));
        }
    }
}
