/*
 * Tests per-login sessions. BoSessaoAcesso keeps at most one active session per login, numbers
 * replacements by version, tracks MFA, and revokes or expires sessions. BoSessaoAcessoCentral
 * validates or revokes a session in a product's database chosen by alias, or through a DALDados it
 * is given. Every test uses fresh logins. A session is checked by login, id, version and whether
 * MFA is required; all must match.
 */
using System;
using IXTEREN.Acesso.BLL;
using IXTEREN.Dados;
using Xunit;
using static IXTEREN.Acesso.DML.TiposAcesso;

namespace IXTEREN.Acesso.Tests
{
    public class SessaoTests
    {
        /// <summary>
        /// Expirar and the central check at 676 use the alias "BPOACECARTAO". They must reach this
        /// object's database for the tests to hold.
        /// </summary>
        private static readonly BoSessaoAcesso Sessoes = new BoSessaoAcesso(TipoProduto.CartaoConsignado);

        /// <summary>No public call makes a session expire before its minute TTL, so the test moves its expiry back.</summary>
        private static void Expirar(string login) => Banco.Executar("BPOACECARTAO",
            "UPDATE SESSAO_ACESSO SET DT_EXPIRACAO = UTC_TIMESTAMP() - INTERVAL 1 MINUTE WHERE USLOGIN = @p0", login);

        [Fact]
        public void AbrirOuSubstituirSessaoSubstituiASessaoAtivaDoLogin()
        {
            var login = Dados.NovoLogin();

            var primeira = Sessoes.AbrirOuSubstituirSessao(login, false, "10.0.0.1", "xunit", "WEB");
            // The padded login is trimmed to the same login, so this call replaces the first
            // session. The version becomes 2 and a new id is issued. With the extra argument 0,
            // the lifetime is still 20 minutes (595).
            var segunda = Sessoes.AbrirOuSubstituirSessao(" " + login + " ", true, "10.0.0.1", "xunit", "WEB", 0);

            Assert.Equal((login, 1, false, false), (primeira.Login, primeira.VersaoSessao, primeira.MfaValidado, primeira.SubstituiuSessaoAnterior));
            Assert.Equal((login, 2, true, true), (segunda.Login, segunda.VersaoSessao, segunda.MfaValidado, segunda.SubstituiuSessaoAnterior));
            Assert.NotEqual(primeira.SessaoId, segunda.SessaoId);
            Assert.InRange((segunda.ExpiraEm - segunda.DataCriacao).TotalMinutes, 19.9, 20.1);
            // The replaced session stops validating, and the current one fails with a stale
            // version (598).
            Assert.False(Sessoes.ValidarSessao(login, primeira.SessaoId, 1, false));
            Assert.True(Sessoes.ValidarSessao(login, segunda.SessaoId, 2, true));
            Assert.False(Sessoes.ValidarSessao(login, segunda.SessaoId, 1, false));
        }

        [Fact]
        public void AbrirOuSubstituirSessaoRecusaLoginVazio()
        {
            Assert.Throws<ArgumentException>(() => Sessoes.AbrirOuSubstituirSessao(" ", false, "10.0.0.1", "xunit", "WEB"));
        }

        [Fact]
        public void MarcarMfaValidadoLiberaASessaoQueExigeMfa()
        {
            var login = Dados.NovoLogin();
            var sessao = Sessoes.AbrirOuSubstituirSessao(login, false, "10.0.0.1", "xunit", "WEB");

            Assert.True(Sessoes.ValidarSessao(login, sessao.SessaoId, 1, false));
            // Requiring MFA rejects a session that has not completed it.
            Assert.False(Sessoes.ValidarSessao(login, sessao.SessaoId, 1, true));
            // A wrong version or an unknown id returns false and leaves the session as it was.
            Assert.False(Sessoes.MarcarMfaValidado(login, sessao.SessaoId, 2));
            Assert.False(Sessoes.MarcarMfaValidado(login, Guid.NewGuid(), 1));
            Assert.True(Sessoes.MarcarMfaValidado(login, sessao.SessaoId, 1));
            Assert.True(Sessoes.ValidarSessao(login, sessao.SessaoId, 1, true));
        }

        [Fact]
        public void RevogarSessaoInvalidaASessaoUmaVez()
        {
            var login = Dados.NovoLogin();
            var sessao = Sessoes.AbrirOuSubstituirSessao(login, true, "10.0.0.1", "xunit", "WEB");

            // Revoking an unknown id returns false, and the active session still validates.
            Assert.False(Sessoes.RevogarSessao(login, Guid.NewGuid(), "outra"));
            Assert.True(Sessoes.ValidarSessao(login, sessao.SessaoId, 1, true));
            Assert.True(Sessoes.RevogarSessao(login, sessao.SessaoId, "logout"));
            Assert.False(Sessoes.ValidarSessao(login, sessao.SessaoId, 1, false));
            // A second revocation finds nothing active and returns false.
            Assert.False(Sessoes.RevogarSessao(login, sessao.SessaoId, "logout"));
        }

        [Fact]
        public void RevogarSessoesDoLoginSoAfetaEsseLogin()
        {
            var login = Dados.NovoLogin();
            var outro = Dados.NovoLogin();
            var sessao = Sessoes.AbrirOuSubstituirSessao(login, true, "10.0.0.1", "xunit", "WEB");
            var sessaoOutro = Sessoes.AbrirOuSubstituirSessao(outro, true, "10.0.0.1", "xunit", "WEB");

            // Returns true only when something was revoked. Afterwards a new session is not a
            // replacement (646).
            Assert.True(Sessoes.RevogarSessoesDoLogin(login, "troca de senha"));
            Assert.False(Sessoes.ValidarSessao(login, sessao.SessaoId, 1, false));
            Assert.True(Sessoes.ValidarSessao(outro, sessaoOutro.SessaoId, 1, true));
            Assert.False(Sessoes.RevogarSessoesDoLogin(login, "troca de senha"));
            Assert.False(Sessoes.AbrirOuSubstituirSessao(login, true, "10.0.0.1", "xunit", "WEB").SubstituiuSessaoAnterior);
        }

        [Fact]
        public void SessaoExpiradaNaoValidaELimparExpiradasARemove()
        {
            var login = Dados.NovoLogin();
            var ativo = Dados.NovoLogin();
            var sessao = Sessoes.AbrirOuSubstituirSessao(login, true, "10.0.0.1", "xunit", "WEB");
            var sessaoAtiva = Sessoes.AbrirOuSubstituirSessao(ativo, true, "10.0.0.1", "xunit", "WEB");
            // Only the first login's session is expired; the other stays valid (663).
            Expirar(login);

            Assert.False(Sessoes.ValidarSessao(login, sessao.SessaoId, 1, false));
            // Removing expired rows makes the next session start again at version 1, with no
            // replacement reported.
            Sessoes.LimparExpiradas();
            var nova = Sessoes.AbrirOuSubstituirSessao(login, true, "10.0.0.1", "xunit", "WEB");

            Assert.Equal((1, false), (nova.VersaoSessao, nova.SubstituiuSessaoAnterior));
            Assert.True(Sessoes.ValidarSessao(ativo, sessaoAtiva.SessaoId, 1, true));
        }

        [Theory]
        [InlineData("", true, 1)]
        [InlineData("LOGIN", false, 1)]
        [InlineData("LOGIN", true, 0)]
        public void ValidarSessaoRecusaEntradaInvalida(string login, bool comId, int versao)
        {
            // Each row breaks one input: an empty login, an empty id, or version 0. None of them
            // throws.
            var sessaoId = comId ? Guid.NewGuid() : Guid.Empty;

            Assert.False(Sessoes.ValidarSessao(login, sessaoId, versao, false));
            Assert.False(Sessoes.MarcarMfaValidado(login, sessaoId, versao));
            Assert.False(new BoSessaoAcessoCentral().ValidarSessao("BPOACECARTAO", login, sessaoId, versao, false));
        }
    }

    public class SessaoAcessoCentralTests
    {
        [Fact]
        public void SessaoCentralRevogaEValidaPorProdutoEPorAlias()
        {
            var bo = new BoSessaoAcesso(TipoProduto.EmprestimoConsignado);
            var central = new BoSessaoAcessoCentral();
            var login = Dados.NovoLogin();
            var s = bo.AbrirOuSubstituirSessao(login, false, "10.0.0.1", "xunit", "WEB");

            // The session opened for EmprestimoConsignado is reached centrally through the alias
            // "BPOACECONSIG".
            Assert.True(central.ValidarSessao("BPOACECONSIG", login, s.SessaoId, 1, false));
            // The alias is trimmed before use.
            Assert.True(central.ValidarSessaoPorAlias(" BPOACECONSIG ", login, s.SessaoId, 1, false));
            Assert.True(central.ValidarSessaoCentral("BPOACECONSIG", login, s.SessaoId, 1, false));
            // The overload without the last argument requires MFA, so a session opened without MFA
            // fails; the one at 702 passes.
            Assert.False(central.ValidarSessao("BPOACECONSIG", login, s.SessaoId, 1));
            // Another product's alias, or an empty alias, finds no session.
            Assert.False(central.ValidarSessao("BPOACECARTAO", login, s.SessaoId, 1, false));
            Assert.False(central.ValidarSessao("", login, s.SessaoId, 1, false));

            // Revokes by product and accepts a null reason; a blank login returns false (699).
            Assert.True(central.RevogarSessoesDoLogin(TipoProduto.EmprestimoConsignado, login, null));
            Assert.False(central.ValidarSessao("BPOACECONSIG", login, s.SessaoId, 1, false));
            Assert.False(central.RevogarSessoesDoLogin(TipoProduto.EmprestimoConsignado, " ", null));

            s = bo.AbrirOuSubstituirSessao(login, true, "10.0.0.1", "xunit", "WEB");
            Assert.True(central.ValidarSessao("BPOACECONSIG", login, s.SessaoId, s.VersaoSessao));
            // Another product's alias or a blank alias revokes nothing. The padded alias with an
            // empty reason does (705), and the product object sees it (706).
            Assert.False(central.RevogarSessoesDoLoginPorAlias("BPOACECARTAO", login, "logout"));
            Assert.False(central.RevogarSessoesDoLoginPorAlias(" ", login, "logout"));
            Assert.True(central.RevogarSessoesDoLoginPorAlias(" BPOACECONSIG ", login, ""));
            Assert.False(bo.ValidarSessao(login, s.SessaoId, s.VersaoSessao, false));
        }

        [Fact]
        public void SessaoCentralUsaODALDadosInformadoEmVezDoAlias()
        {
            var login = Dados.NovoLogin();
            var s = new BoSessaoAcesso(TipoProduto.NaoDefinido).AbrirOuSubstituirSessao(login, true, "10.0.0.1", "xunit", "WEB");
            // With DALDados set, that database is used and the alias "OUTRA_BASE" is ignored.
            // Without DALDados, the unknown alias validates nothing (719).
            var central = new BoSessaoAcessoCentral { DALDados = FactoryDados.CreateDALDados("BPOACESSO") };

            Assert.True(central.ValidarSessao("OUTRA_BASE", login, s.SessaoId, 1, true));
            Assert.True(central.RevogarSessoesDoLoginPorAlias("OUTRA_BASE", login, "logout"));
            Assert.False(central.ValidarSessao("OUTRA_BASE", login, s.SessaoId, 1, false));
            Assert.False(new BoSessaoAcessoCentral().ValidarSessao("OUTRA_BASE", login, s.SessaoId, 1, false));
        }
    }
}
