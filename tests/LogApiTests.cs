/*
 * Exercises BoLogAPI for external API requests and responses, webhook calls, request IDs, the NLog
 * database target it builds, and the log rules. Each log test uses a random proposal number and
 * endpoint name, so its filters only match rows it wrote itself. Those rows are read back through
 * the Consultar methods as DataSets or strings. The NLog test wires the returned target to a real
 * logger and checks the written row through BoLogAPI.
 */
using System;
using System.Data;
using System.Linq;
using IXTEREN.Acesso.BLL;
using IXTEREN.Padrao.Exceptions;
using IXTEREN.Padrao.Log;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;
using static IXTEREN.Acesso.DML.TiposAcesso;

namespace IXTEREN.Acesso.Tests
{
    /// <summary>
    /// BoLogAPI. The log rules live in one table that AtualizarRegras replaces as a whole, so every
    /// rule test stays in this class (its tests run one after another).
    /// </summary>
    public class LogApiTests
    {
        private readonly BoLogAPI _log = new BoLogAPI(TipoProduto.EmprestimoConsignado);

        /// <summary>
        /// The hash % 1000000000 lies between -999999999 and 999999999, so Abs never sees
        /// int.MinValue. The result therefore runs from 1 to 1000000000.
        /// </summary>
        private static int NovaProposta() => Math.Abs(Guid.NewGuid().GetHashCode() % 1000000000) + 1;

        /// <summary>
        /// Appends ten hex characters of a new GUID to the prefix.
        /// </summary>
        private static string NovoNome(string prefixo) => prefixo + Guid.NewGuid().ToString("N").Substring(0, 10);

        [Fact]
        public void RequisicaoERespostaDeApiExterna()
        {
            var proposta = NovaProposta();
            var endpoint = NovoNome("/api/propostas/");
            _log.IncluirLogAPI(proposta, "ADMIN", "<xml/>");

            // The returned id ties the response to its request and is the key for the detail
            // queries.
            var id = _log.IncluirLogRequest(proposta, endpoint, "POST", "ADMIN", "{\"req\":1}");
            _log.IncluirLogResponse(id, 201, "{\"res\":1}");

            var hoje = DateTime.Today;
            // The search takes a date range, an endpoint and a proposal. Rows come back in the
            // first table, with the id in LAID and the status in LRSTATUS.
            var linhas = _log.ConsultarLogApiExterna(hoje, hoje, endpoint, proposta).Tables[0].Rows;
            Assert.Equal(id, Convert.ToInt32(Assert.Single(linhas.Cast<DataRow>())["LAID"]));
            Assert.Equal(201, Convert.ToInt32(linhas[0]["LRSTATUS"]));
            Assert.Empty(_log.ConsultarLogApiExterna(hoje, hoje, endpoint, proposta + 1).Tables[0].Rows);
            // A range that ends yesterday excludes the row written today.
            Assert.Empty(_log.ConsultarLogApiExterna(hoje.AddDays(-3), hoje.AddDays(-1), endpoint, proposta).Tables[0].Rows);
            Assert.Equal("{\"req\":1}", _log.ConsultarLogApiExternaRequest(id));
            Assert.Equal("{\"res\":1}", _log.ConsultarLogApiExternaResponse(id));
            // An unknown id gives an empty string, not null.
            Assert.Equal(string.Empty, _log.ConsultarLogApiExternaResponse(id + 100000));
        }

        [Fact]
        public void WebHookDaInclusaoAConsulta()
        {
            var proposta = NovaProposta();
            var chave = NovoNome("K");

            var idCurto = _log.IncluirLogWebHook(proposta, "/webhook/curto", "{\"a\":1}");
            // The typed overload adds a type and a key. Its proposal starts at 0 and is set
            // afterwards by LogWebHookAlterarNroProposta.
            var idTipado = _log.IncluirLogWebHook(0, "/webhook/tipado", "{\"b\":2}", "STATUS", chave);
            _log.LogWebHookAlterarNroProposta(idTipado, proposta);

            Assert.True(idCurto > 0);
            // IDs grow with each insert.
            Assert.True(idTipado > idCurto);
            Assert.Equal(2, _log.ConsultarLogWebHookProposta(proposta).Tables[0].Rows.Count);
            // Filtering by type and key leaves only the typed call, whose id is in LWIDREQ.
            var filtrado = _log.ConsultarLogWebHookProposta(proposta, "STATUS", chave).Tables[0].Rows;
            Assert.Equal(idTipado, Convert.ToInt32(Assert.Single(filtrado.Cast<DataRow>())["LWIDREQ"]));
            var webHook = _log.ConsultarLogWebHookIDRequisicao(idTipado);
            Assert.Equal(proposta, webHook.NumeroProposta);
            Assert.Equal("/webhook/tipado", webHook.EndPoint);
            Assert.Equal("{\"b\":2}", webHook.Body);
            // An unknown id gives null.
            Assert.Null(_log.ConsultarLogWebHookIDRequisicao(idTipado + 100000));
        }

        [Fact]
        public void GerarIDRequestDaUmIdNovoACadaChamada()
        {
            var primeiro = _log.GerarIDRequest();
            var segundo = _log.GerarIDRequest();

            Assert.True(primeiro > 0);
            Assert.True(segundo > primeiro);
        }

        [Fact]
        public void RetornaConfiguracoesDatabaseNaBaseDoAcesso()
        {
            // The target comes preset with its name, a connection to BPOACESSO and the stored
            // procedure. The command text is wrapped in single quotes, hence the Trim.
            var alvo = _log.RetornaConfiguracoesDatabase("logApi");

            Assert.Equal("logApi", alvo.Name);
            Assert.Contains("Database=BPOACESSO", alvo.ConnectionString.ToString());
            Assert.Equal(CommandType.StoredProcedure, alvo.CommandType);
            Assert.Equal("IXTEREN_SP_LOGAPIEXT_REQUEST_ATUALIZAR_V2", alvo.CommandText.ToString().Trim('\''));

            // The caller's part: provider and one parameter per procedure parameter, by name.
            alvo.DBProvider = "MySqlConnector.MySqlConnection, MySqlConnector";
            foreach (var campo in new[] { "idreq", "nrprop", "endpoint", "method", "login", "body" })
            {
                alvo.Parameters.Add(new DatabaseParameterInfo("p_" + campo, "${event-properties:item=" + campo + "}"));
            }
            // The colons are escaped with backslashes inside the NLog layout so they are not read
            // as option separators.
            alvo.Parameters.Add(new DatabaseParameterInfo("p_data", "${date:format=yyyy-MM-dd HH\\:mm\\:ss}"));
            var configuracao = new LoggingConfiguration();
            configuracao.AddRuleForAllLevels(alvo);
            // Makes NLog throw on a failed write instead of swallowing it, so a wrong parameter
            // mapping fails the test.
            LogManager.ThrowExceptions = true;
            var logger = new LogFactory(configuracao).GetLogger("logApi");

            var central = new BoLogAPI(TipoProduto.NaoDefinido); // the target always writes BPOACESSO
            // The id comes from GerarIDRequest and is the key used to read the request body back
            // at the end.
            var id = central.GerarIDRequest();
            var evento = new LogEventInfo(NLog.LogLevel.Info, "logApi", "requisicao");
            // Each property fills the event-properties layout of the parameter with the same name.
            evento.Properties["idreq"] = id;
            evento.Properties["nrprop"] = NovaProposta();
            evento.Properties["endpoint"] = "/api/nlog";
            evento.Properties["method"] = "POST";
            evento.Properties["login"] = "ADMIN";
            evento.Properties["body"] = "{\"nlog\":1}";
            logger.Log(evento);

            Assert.Equal("{\"nlog\":1}", central.ConsultarLogApiExternaRequest(id));
        }

        [Fact]
        public void RegrasSubstituidasConsultadasEAlteradas()
        {
            var grupo = NovoNome("g");
            // Only these two rules remain after the replace, so the list is compared exactly. It
            // comes back sorted by endpoint.
            _log.AtualizarRegras(new[] { Regra(grupo + ".incluir", 2), Regra(grupo + ".consultar", 4) });

            Assert.Equal(new[] { grupo + ".consultar", grupo + ".incluir" }, _log.ConsultarRegras().Select(r => r.Endpoint));
            // The endpoint is trimmed before the lookup.
            _log.AlterarNivelRegra("  " + grupo + ".incluir ", 5);
            Assert.Equal(5, _log.ConsultarRegra(grupo + ".incluir").Nivel);
            Assert.Null(_log.ConsultarRegra(grupo + ".excluir"));
        }

        [Fact]
        public void AtualizarRegrasPorAPIGroupTrocaSoOsGruposEnviados()
        {
            var a = NovoNome("a");
            var b = NovoNome("b");
            var c = NovoNome("c");
            _log.AtualizarRegras(new[] { Regra(a + ".velha", 1), Regra(b + ".velha", 1), Regra(c + ".fica", 3) });

            // Rules under the a and b prefixes are replaced while c's is kept. The prefixes a, b
            // and c also fix the sort order used in the check.
            _log.AtualizarRegrasPorAPIGroup(new[] { Regra(a + ".nova", 2), Regra(b + ".nova", 4) });

            Assert.Equal(new[] { a + ".nova:2", b + ".nova:4", c + ".fica:3" },
                _log.ConsultarRegras().Select(r => r.Endpoint + ":" + r.Nivel));
        }

        [Theory]
        [InlineData(" ", 1, "Informe a regra legada de Log API.")]
        [InlineData(null, 1, "Informe a regra legada de Log API.")]
        [InlineData("existe", -1, "O nível de Log API deve estar entre 0 e 6.")]
        [InlineData("existe", 7, "O nível de Log API deve estar entre 0 e 6.")]
        [InlineData("naoexiste", 3, "A regra legada de Log API informada não existe.")]
        public void AlterarNivelRegraRecusa(string regra, int nivel, string mensagem)
        {
            var nome = NovoNome("r");
            _log.AtualizarRegras(new[] { Regra(nome + ".existe", 1) });

            // Blank or null names are passed as they are. Others get the rule's prefix, so existe
            // hits the rule just made and naoexiste hits a missing one.
            var erro = Assert.Throws<MsgWarningException>(() => _log.AlterarNivelRegra(string.IsNullOrWhiteSpace(regra) ? regra : nome + "." + regra, nivel));

            Assert.Equal(mensagem, erro.Message);
            // A refused change leaves the level at 1.
            Assert.Equal(1, _log.ConsultarRegra(nome + ".existe").Nivel);
        }

        private static RegraLogApi Regra(string endpoint, int nivel) => new RegraLogApi { Endpoint = endpoint, Nivel = nivel };
    }
}
