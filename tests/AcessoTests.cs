/*
 * Exercises the access-control business objects against live databases. IP allow-list entries are
 * included, changed, paged and removed through BoIPsAcesso. A system row is inserted with plain
 * SQL and then read back through BoSistemas, and transaction extracts are written and read again.
 * An audit-log write is checked by reading its columns directly. Tests draw random IP ranges,
 * system codes and logins so that runs against the same database rarely collide, and they delete
 * the IP entries whose leftovers would change later lookups.
 */
using System;
using System.Linq;
using IXTEREN.Acesso.BLL;
using IXTEREN.Acesso.Modelos;
using IXTEREN.Dados;
using MySqlConnector;
using Xunit;
using static IXTEREN.Acesso.DML.TiposAcesso;

namespace IXTEREN.Acesso.Tests
{
    /// <summary>Plain SQL, with parameters @p0, @p1..., for what no public call writes or reads.</summary>
    internal static class Banco
    {
        public static object Executar(string banco, string sql, params object[] valores)
        {
            using var conexao = new MySqlConnection(((IDadosParaLogin)FactoryDados.CreateDALDados(banco)).StringConexao());
            conexao.Open();
            using var cmd = new MySqlCommand(sql, conexao);
            for (int i = 0; i < valores.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, valores[i]);
            return cmd.ExecuteScalar();
        }
    }

    public class IPsAcessoTests
    {
        /// <summary>
        /// One instance bound to one product is shared by all tests in the class; tests stay apart
        /// only through random address ranges.
        /// </summary>
        private static readonly BoIPsAcesso IPs = new BoIPsAcesso(TipoProduto.FinanciamentoVeiculos);

        /// <summary>
        /// Builds a random three-octet prefix ending in a dot, with the first octet from 1 to 223
        /// because Next's upper bound is exclusive. Callers append the last octet, so 17.4.200.
        /// plus 1 gives 17.4.200.1.
        /// </summary>
        private static string NovaFaixa() => $"{Random.Shared.Next(1, 224)}.{Random.Shared.Next(256)}.{Random.Shared.Next(256)}.";

        [Fact]
        public void IPsAcessoIncluiAlteraConsultaEExclui()
        {
            var ip = NovaFaixa() + "1";
            var novoIp = NovaFaixa() + "2";

            IPs.IncluirIPAcesso(ip, "Filial");
            // Assert.Single both checks that exactly one entry matches and returns it, which is
            // how the new row's ID is obtained.
            var incluido = Assert.Single(IPs.ObterIPsAcesso(ip));
            IPs.AlterarIPAcesso(incluido.ID, novoIp, "Matriz");
            var alterado = IPs.ObterIPPorID(incluido.ID);

            Assert.Equal((ip, "Filial"), (incluido.IP, incluido.Descricao));
            Assert.Equal((novoIp, "Matriz"), (alterado.IP, alterado.Descricao));
            // The old address no longer matches, which shows the update replaced the IP rather
            // than adding a second row.
            Assert.Empty(IPs.ObterIPsAcesso(ip));
            IPs.ExcluirIPAcesso(incluido.ID);
            // A removed ID reads back as null; the next check shows no row is left under the new
            // address either.
            Assert.Null(IPs.ObterIPPorID(incluido.ID));
            Assert.Empty(IPs.ObterIPsAcesso(novoIp));
        }

        [Fact]
        public void IPsAcessoPaginaEContaPeloFiltro()
        {
            var faixa = NovaFaixa();
            foreach (var final in new[] { "1", "2", "3" })
                IPs.IncluirIPAcesso(faixa + final, "Faixa");

            // The count covers all three entries whose IP starts with the shared prefix.
            Assert.Equal(3, IPs.ConsultarIPsAcesso_QtdListaPaginada(faixa));
            // The test expects start 1 and size 2 to yield the second and third addresses. A start
            // of 3, past the last row, gives null rather than an empty list.
            Assert.Equal(new[] { faixa + "2", faixa + "3" }, IPs.ConsultarIPsAcesso_ListaPaginada(faixa, 1, 2).Select(i => i.IP));
            Assert.Null(IPs.ConsultarIPsAcesso_ListaPaginada(faixa, 3, 2));
        }

        [Fact]
        public void IPCuringaLiberaQualquerEndereco()
        {
            var ip = NovaFaixa() + "9";
            // Checked first so that the match found later can be credited to the wildcard alone.
            Assert.Empty(IPs.ObterIPsAcesso(ip));

            IPs.IncluirIPAcesso("*.*.*.*", "Todos");
            var curinga = Assert.Single(IPs.ObterIPsAcesso(ip));
            // Removed right after the lookup and before the field checks, so a wrong field value
            // cannot leave an entry that lets every address through for other tests.
            IPs.ExcluirIPAcesso(curinga.ID);

            Assert.Equal("*.*.*.*", curinga.IP);
            Assert.Empty(IPs.ObterIPsAcesso(ip));
        }
    }

    public class SistemasExtratoAuditTests
    {
        [Fact]
        public void ConsultarSistemasDisponiveisListaOSistemaCadastrado()
        {
            // A random code from 1000 upward keeps the inserted system distinct across runs, and
            // the name is derived from it so both can be matched.
            var codigo = Random.Shared.Next(1000, int.MaxValue);
            var nome = "S" + codigo;
            // The row is written directly into the database that the test expects BoSistemas for
            // CartaoConsignado to read.
            Banco.Executar("BPOACECARTAO", "INSERT INTO SISTEMA (SICODSIS, SINOMESIS, SIDESCRICAO) VALUES (@p0, @p1, @p2)", codigo, nome, "Sistema de teste");

            var sistema = Assert.Single(new BoSistemas(TipoProduto.CartaoConsignado).ConsultarSistemasDisponiveis(), s => s.CodigoSistema == codigo);

            Assert.Equal((nome, "Sistema de teste"), (sistema.NomeSistema, sistema.DescricaoSistema));
        }

        [Fact]
        public void ExtratoTransacaoIncluiEConsulta()
        {
            var bo = new BoExtratoTransacao(TipoProduto.EmprestimoConsignado);
            // Two seconds of slack on each side allow for clock and rounding differences between
            // this process and the database.
            var antes = DateTime.Now.AddSeconds(-2);

            var id = bo.IncluirExtratoTransacao("10.1.2.3", 42, RotinaTransacao.Alteracao);
            var extrato = bo.ConsultarExtratoTransacao(id);

            Assert.True(id > 0);
            Assert.Equal((id, "10.1.2.3", 42, RotinaTransacao.Alteracao), (extrato.ID, extrato.IP, extrato.CodigoUsuario, extrato.Rotina));
            Assert.InRange(extrato.DataEHora, antes, DateTime.Now.AddSeconds(2));
            // An ID far past the new one reads back as an object with ID 0, not as null.
            Assert.Equal(0, bo.ConsultarExtratoTransacao(id + 1000000).ID);
        }

        [Fact]
        public void RegistrarAuditLogGravaOAcessoEIgnoraNulo()
        {
            var login = Dados.NovoLogin();
            var bo = new BoAuditLog(TipoProduto.NaoDefinido);

            // Passing null must not throw.
            bo.RegistrarAuditLog(null);
            bo.RegistrarAuditLog(new AuditLog
            {
                Login = login, Sistema = "BPOCONSIG", UrlAcessada = "/Proposta/Editar", NRProp = 123, Ip = "10.1.2.3",
                Observacao = "Alterou", DataHoraLog = new DateTime(2024, 1, 2, 3, 4, 5)
            });

            // CONCAT_WS joins the stored columns with pipes, so one scalar comparison checks them
            // all, including the date-time as MySQL formats it. Filtering by the fresh login keeps
            // other tests' rows out.
            Assert.Equal("BPOCONSIG|/Proposta/Editar|123|10.1.2.3|Alterou|2024-01-02 03:04:05", Banco.Executar("BPOACESSO",
                "SELECT CONCAT_WS('|', ALSISTEMA, ALURL, ALNRPROP, ALIP, ALOBSERVACAO, ALDATAHORA) FROM AUDITLOG WHERE ALLOGIN = @p0", login));
        }
    }
}
