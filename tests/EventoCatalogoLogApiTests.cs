/*
 * Tests the Log API catalog and event store. CatalogoTeste publishes rule catalogs through
 * BoCatalogoLogApi.Sincronizar for a new application ID in each test, and it builds events and
 * filters for BoEventoLogApi. Catalog tests follow how repeated publications count rules as
 * included, updated, kept, obsoleted or reactivated, and how a rule's level is changed. Event
 * tests cover storing and reading events, idempotent inclusion resolved through the catalog,
 * filter validation, and a batch sink that skips bad items. A second publication that leaves a
 * rule out is how these tests make a rule obsolete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IXTEREN.Acesso.BLL;
using IXTEREN.Acesso.DML;
using IXTEREN.Acesso.Services;
using IXTEREN.Logs.Models;
using IXTEREN.Padrao.Exceptions;
using Xunit;
using static IXTEREN.Acesso.DML.TiposAcesso;

namespace IXTEREN.Acesso.Tests
{
    /// <summary>Catalog and events of one fresh application per test.</summary>
    internal static class CatalogoTeste
    {
        /// <summary>
        /// The product for which every catalog and event object in this file is built.
        /// </summary>
        public const TipoProduto Produto = TipoProduto.CartaoConsignado;
        /// <summary>
        /// Sixty-four hex characters, the length of a hex SHA-256 digest. Events send it in upper
        /// case for the request, and the tests expect it back in lower case.
        /// </summary>
        public static readonly string Sha = new string('a', 64);

        /// <summary>
        /// A GUID without dashes keeps each test's catalog and events apart.
        /// </summary>
        public static string NovaAplicacao() => "app-" + Guid.NewGuid().ToString("N");

        /// <summary>
        /// Every rule is published with a one-item product list and with the given aliases.
        /// </summary>
        public static RegraPublicadaLogApi Regra(string ruleKey, string nome = "Regra", params string[] aliases) =>
            new RegraPublicadaLogApi { RuleKey = ruleKey, Nome = nome, Aliases = aliases.ToList(), Produtos = new List<int> { 1 } };

        /// <summary>
        /// The catalog hash is derived from the version, so publishing the same version again gives
        /// the same hash.
        /// </summary>
        public static ResultadoSincronizacaoCatalogoLogApi Publicar(string aplicacao, string versao, params RegraPublicadaLogApi[] regras) =>
            new BoCatalogoLogApi(Produto).Sincronizar(new PublicacaoCatalogoLogApi
            {
                ApplicationId = aplicacao, VersaoCatalogo = versao, HashCatalogo = "h" + versao, Regras = regras.ToList()
            });

        /// <summary>
        /// Scope and method are given in mixed case. The response payload is marked truncated, with
        /// content shorter than its stated original length, and completion falls one second after
        /// the start.
        /// </summary>
        public static EventoLogApi Evento(string aplicacao, string ruleKey, DateTimeOffset inicio) => new EventoLogApi
        {
            CorrelationId = Guid.NewGuid(), ApplicationId = aplicacao, RuleKey = ruleKey, Escopo = "Saida", Metodo = "post",
            Endpoint = "/api/propostas", DataInicioUtc = inicio, DataConclusaoUtc = inicio.AddSeconds(1), StatusCode = 200,
            NumeroProposta = 123, Usuario = "ADMIN",
            PayloadRequisicao = new PayloadEventoLogApi { Conteudo = "{\"a\":1}", TamanhoOriginal = 7, Sha256 = Sha.ToUpper() },
            PayloadResposta = new PayloadEventoLogApi { Conteudo = "{\"b\"", TamanhoOriginal = 9, Truncado = true, Sha256 = Sha }
        };

        /// <summary>
        /// A two-minute window centred on the start and limited to the one application.
        /// </summary>
        public static FiltroEventoLogApi Filtro(string aplicacao, DateTimeOffset inicio) => new FiltroEventoLogApi
        {
            DataInicioUtc = inicio.AddMinutes(-1), DataFinalUtc = inicio.AddMinutes(1), ApplicationId = aplicacao
        };
    }

    public class CatalogoLogApiTests
    {
        private readonly BoCatalogoLogApi _catalogo = new BoCatalogoLogApi(CatalogoTeste.Produto);

        [Fact]
        public void SincronizarConsultarEAlterarNivel()
        {
            var app = CatalogoTeste.NovaAplicacao();

            // Publishes two new rules, the first one carrying an alias.
            var resultado = CatalogoTeste.Publicar(app, "1", CatalogoTeste.Regra("propostas.incluir", "Incluir", "legado.incluir"),
                CatalogoTeste.Regra("propostas.consultar"));
            // The key is given in upper case yet still finds the rule, so keys match regardless of
            // case here.
            _catalogo.AlterarNivel(app, "PROPOSTAS.INCLUIR", 5, "ADMIN");

            Assert.Equal((2, true), (resultado.Incluidas, resultado.Alterado));
            var regras = _catalogo.Consultar(app).Regras;
            // Consultar lists rules sorted by key.
            Assert.Equal(new[] { "propostas.consultar", "propostas.incluir" }, regras.Select(r => r.RuleKey));
            var incluir = regras[1];
            // The version and hash are those of the publication that brought the rule; status
            // reads A here, against O for the obsolete rule in the next test.
            Assert.Equal(("Incluir", "A", 5, "1", "h1"), (incluir.Nome, incluir.Status, incluir.Nivel, incluir.VersaoCatalogo, incluir.HashCatalogo));
            Assert.Equal(new[] { "legado.incluir" }, incluir.Aliases);
            Assert.Equal(new[] { 1 }, incluir.Produtos);
            // Changing the level raises the configuration version above zero; in
            // AlterarNivelIgualNaoGrava it stays 0.
            Assert.True(incluir.VersaoConfiguracao > 0);
        }

        [Fact]
        public void SincronizarContaMantidasAtualizadasObsoletasEReativadas()
        {
            var app = CatalogoTeste.NovaAplicacao();
            CatalogoTeste.Publicar(app, "1", CatalogoTeste.Regra("a"), CatalogoTeste.Regra("b"), CatalogoTeste.Regra("c"), CatalogoTeste.Regra("velha"));

            // Against the first publication: a is kept, and b (new name) and velha (now under key
            // nova with velha as its alias) are updated. d is included and c, left out, goes
            // obsolete, which gives 1 included, 2 updated, 1 obsolete and 1 kept.
            var segunda = CatalogoTeste.Publicar(app, "1", CatalogoTeste.Regra("a"), CatalogoTeste.Regra("b", "Outro nome"),
                CatalogoTeste.Regra("d"), CatalogoTeste.Regra("nova", "Regra", "velha"));
            var semObsoletas = _catalogo.Consultar(app).Regras.Select(r => r.RuleKey);
            // Passing true also lists obsolete rules.
            var comObsoletas = _catalogo.Consultar(app, true).Regras;
            // Version 2 brings c back, so c is reactivated and the other four count as kept. The
            // version change also updates the application metadata.
            var terceira = CatalogoTeste.Publicar(app, "2", CatalogoTeste.Regra("a"), CatalogoTeste.Regra("b", "Outro nome"),
                CatalogoTeste.Regra("c"), CatalogoTeste.Regra("d"), CatalogoTeste.Regra("nova", "Regra", "velha"));
            var repetida = CatalogoTeste.Publicar(app, "2", CatalogoTeste.Regra("a"), CatalogoTeste.Regra("b", "Outro nome"),
                CatalogoTeste.Regra("c"), CatalogoTeste.Regra("d"), CatalogoTeste.Regra("nova", "Regra", "velha"));

            Assert.Equal((1, 2, 0, 1, 1, false), (segunda.Incluidas, segunda.Atualizadas, segunda.Reativadas, segunda.Obsoletas, segunda.Mantidas, segunda.MetadadosAplicacaoAtualizados));
            Assert.Equal(new[] { "a", "b", "d", "nova" }, semObsoletas);
            Assert.Equal("O", comObsoletas.Single(r => r.RuleKey == "c").Status);
            Assert.Equal(new[] { "velha" }, comObsoletas.Single(r => r.RuleKey == "nova").Aliases);
            Assert.Equal((0, 0, 1, 0, 4, true), (terceira.Incluidas, terceira.Atualizadas, terceira.Reativadas, terceira.Obsoletas, terceira.Mantidas, terceira.MetadadosAplicacaoAtualizados));
            Assert.Equal((5, false), (repetida.Mantidas, repetida.Alterado));
            // Kept rules still take the new catalog version.
            Assert.All(_catalogo.Consultar(app).Regras, r => Assert.Equal("2", r.VersaoCatalogo));
        }

        /// <summary>
        /// Each row spoils one argument and expects its warning; null in the first column stands
        /// for the application created inside the test, and levels 0 to 6 are accepted.
        /// </summary>
        [Theory]
        [InlineData(" ", "r", 1, "ADMIN", "Informe o identificador da aplicação.")]
        [InlineData(null, " ", 1, "ADMIN", "Informe a chave da regra de Log API.")]
        [InlineData(null, "r", -1, "ADMIN", "O nível de Log API deve estar entre 0 e 6.")]
        [InlineData(null, "r", 7, "ADMIN", "O nível de Log API deve estar entre 0 e 6.")]
        [InlineData(null, "r", 1, " ", "Informe o usuário responsável pela alteração.")]
        [InlineData(null, "outra", 1, "ADMIN", "A regra de Log API informada não existe.")]
        [InlineData(null, "obsoleta", 1, "ADMIN", "A regra de Log API informada está obsoleta.")]
        public void AlterarNivelRecusa(string app, string ruleKey, int nivel, string usuario, string mensagem)
        {
            var nova = CatalogoTeste.NovaAplicacao();
            CatalogoTeste.Publicar(nova, "1", CatalogoTeste.Regra("r"), CatalogoTeste.Regra("obsoleta"));
            // Publishing again without obsoleta makes it obsolete, so the last row reaches that
            // case; outra was never published.
            CatalogoTeste.Publicar(nova, "1", CatalogoTeste.Regra("r"));

            var erro = Assert.Throws<MsgWarningException>(() => _catalogo.AlterarNivel(app ?? nova, ruleKey, nivel, usuario));

            Assert.Equal(mensagem, erro.Message);
        }

        [Fact]
        public void AlterarNivelIgualNaoGrava()
        {
            var app = CatalogoTeste.NovaAplicacao();
            CatalogoTeste.Publicar(app, "1", CatalogoTeste.Regra("r"));
            // Reuses the level the rule already has, so nothing changes.
            var nivelInicial = _catalogo.Consultar(app).Regras.Single().Nivel;

            _catalogo.AlterarNivel(app, "r", nivelInicial, "ADMIN");

            // An unchanged level leaves the configuration version at 0.
            Assert.Equal(0, _catalogo.Consultar(app).Regras.Single().VersaoConfiguracao);
        }
    }

    public class EventoLogApiTests
    {
        private readonly BoEventoLogApi _eventos = new BoEventoLogApi(CatalogoTeste.Produto);

        [Fact]
        public void IncluirConsultarEPesquisar()
        {
            var app = CatalogoTeste.NovaAplicacao();
            // The start has a non-UTC offset; the value read back still compares equal because
            // DateTimeOffset equality compares the instant.
            var inicio = new DateTimeOffset(2026, 3, 10, 10, 0, 0, TimeSpan.FromHours(-3));
            var evento = CatalogoTeste.Evento(app, "propostas.incluir", inicio);

            // No catalog is published here, yet Incluir accepts the rule, unlike
            // IncluirIdempotente below.
            var id = _eventos.Incluir(evento);

            var lido = _eventos.Consultar(evento.CorrelationId);
            // Scope comes back in lower case and method in upper case.
            Assert.Equal((id, app, "saida", "POST", 200, 123L), (lido.Id, lido.ApplicationId, lido.Escopo, lido.Metodo, lido.StatusCode, lido.NumeroProposta));
            Assert.Equal(inicio, lido.DataInicioUtc);
            Assert.Equal(("{\"a\":1}", 7, false, CatalogoTeste.Sha), (lido.PayloadRequisicao.Conteudo, lido.PayloadRequisicao.TamanhoOriginal, lido.PayloadRequisicao.Truncado, lido.PayloadRequisicao.Sha256));
            Assert.True(lido.PayloadResposta.Truncado);
            // An unknown correlation ID reads back as null.
            Assert.Null(_eventos.Consultar(Guid.NewGuid()));
            var achados = _eventos.Pesquisar(CatalogoTeste.Filtro(app, inicio));
            Assert.Equal(evento.CorrelationId, Assert.Single(achados).CorrelationId);
            // A new filter asking for a status that no event has returns nothing.
            var filtro = CatalogoTeste.Filtro(app, inicio);
            filtro.StatusCode = 500;
            Assert.Empty(_eventos.Pesquisar(filtro));
        }

        [Fact]
        public void IncluirIdempotenteSegueOCatalogo()
        {
            var app = CatalogoTeste.NovaAplicacao();
            CatalogoTeste.Publicar(app, "1", CatalogoTeste.Regra("propostas.incluir", "Regra", "legado.incluir"), CatalogoTeste.Regra("obsoleta"));
            // Leaves obsoleta out so that it becomes obsolete, and keeps the alias legado.incluir.
            CatalogoTeste.Publicar(app, "1", CatalogoTeste.Regra("propostas.incluir", "Regra", "legado.incluir"));
            var inicio = DateTimeOffset.UtcNow;
            // The event names the rule by its alias in upper case.
            var evento = CatalogoTeste.Evento(app, "LEGADO.INCLUIR", inicio);

            var primeiro = _eventos.IncluirIdempotente(evento);
            // Same correlation ID and content: the first ID comes back flagged as already
            // existing, and no row is added.
            var repetido = _eventos.IncluirIdempotente(Repetir(evento));

            Assert.False(primeiro.JaExistente);
            Assert.Equal((primeiro.Id, true), (repetido.Id, repetido.JaExistente));
            // The stored key is the rule's own key, not the alias that was sent.
            Assert.Equal("propostas.incluir", _eventos.Consultar(evento.CorrelationId).RuleKey);
            Assert.Single(_eventos.Pesquisar(CatalogoTeste.Filtro(app, inicio)));
            Assert.Equal("A regra de Log API informada não existe no catálogo da aplicação.",
                Assert.Throws<MsgWarningException>(() => _eventos.IncluirIdempotente(CatalogoTeste.Evento(app, "desconhecida", inicio))).Message);
            Assert.Equal("A regra de Log API informada está obsoleta.",
                Assert.Throws<MsgWarningException>(() => _eventos.IncluirIdempotente(CatalogoTeste.Evento(app, "obsoleta", inicio))).Message);
            // The same correlation with a different scope is a conflict, not a repeat.
            var outroEscopo = Repetir(evento);
            outroEscopo.Escopo = "entrada";
            Assert.Equal("A correlação informada já pertence a outro evento de Log API.",
                Assert.Throws<MsgWarningException>(() => _eventos.IncluirIdempotente(outroEscopo)).Message);
        }

        private static EventoLogApi Repetir(EventoLogApi evento)
        {
            // Rebuilds an identical event that names the rule by its lower-case alias, then gives
            // it the original correlation ID, so alias case does not stop it counting as a repeat.
            var copia = CatalogoTeste.Evento(evento.ApplicationId, "legado.incluir", evento.DataInicioUtc);
            copia.CorrelationId = evento.CorrelationId;
            return copia;
        }

        private static readonly DateTimeOffset Janeiro = new DateTimeOffset(2026, 1, 1, 0, 0, 0, TimeSpan.Zero);

        /// <summary>
        /// Each row gives a start day (0 means unset), an end day, a proposal number, a status and
        /// the expected warning. Days 1 and 33 span 32 days, which is past the 31-day limit.
        /// </summary>
        [Theory]
        [InlineData(0, 1, null, null, "Informe o período da pesquisa de Log API.")]
        [InlineData(2, 1, null, null, "A data final não pode ser anterior à data inicial.")]
        [InlineData(1, 33, null, null, "O período máximo da pesquisa de Log API é de 31 dias.")]
        [InlineData(1, 2, 0L, null, "O número da proposta deve ser maior que zero.")]
        [InlineData(1, 2, null, 99, "O status HTTP deve estar entre 100 e 599.")]
        [InlineData(1, 2, null, 600, "O status HTTP deve estar entre 100 e 599.")]
        public void PesquisarRecusaFiltros(int diaInicio, int diaFinal, long? proposta, int? status, string mensagem)
        {
            var filtro = new FiltroEventoLogApi
            {
                DataInicioUtc = diaInicio == 0 ? default : Janeiro.AddDays(diaInicio),
                DataFinalUtc = Janeiro.AddDays(diaFinal),
                NumeroProposta = proposta,
                StatusCode = status
            };

            Assert.Equal(mensagem, Assert.Throws<MsgWarningException>(() => _eventos.Pesquisar(filtro)).Message);
        }

        [Fact]
        public void PersistAsyncRegistraRejeitadosESegueOLote()
        {
            var app = CatalogoTeste.NovaAplicacao();
            CatalogoTeste.Publicar(app, "1", CatalogoTeste.Regra("r"));
            // DateTime.UtcNow converts implicitly to a zero-offset DateTimeOffset when it is
            // passed to Filtro.
            var inicio = DateTime.UtcNow;
            var memoria = new NLog.Targets.MemoryTarget("sink") { Layout = "${message}" };
            // Warnings go to memory; this replaces the process-wide NLog setup.
            NLog.Config.SimpleConfigurator.ConfigureForTargetLogging(memoria, NLog.LogLevel.Warn);
            var primeiro = Exchange(app, "r", inicio);
            var ultimo = Exchange(app, "r", inicio);

            // A null item and an exchange with an unknown rule sit between two good ones. The sink
            // logs each bad item as rejected and carries on, so the last exchange is stored as
            // well.
            new AcessoLogApiExchangeSink(CatalogoTeste.Produto).PersistAsync(
                new[] { primeiro, null, Exchange(app, "desconhecida", inicio), ultimo }, CancellationToken.None).Wait();

            Assert.NotNull(_eventos.Consultar(primeiro.CorrelationId));
            Assert.NotNull(_eventos.Consultar(ultimo.CorrelationId));
            // Only the two valid events fall in the window.
            Assert.Equal(2, _eventos.Pesquisar(CatalogoTeste.Filtro(app, inicio)).Count);
            // One rejection line per bad item: the null one mentions nulo, and the unknown-rule
            // one mentions the application ID.
            Assert.Equal(2, memoria.Logs.Count(l => l.Contains("rejeitado") && (l.Contains("nulo") || l.Contains(app))));
        }

        /// <summary>
        /// Builds the sink's exchange model with no completion time and no response payload.
        /// </summary>
        private static LogApiExchange Exchange(string app, string ruleKey, DateTime inicio) => new LogApiExchange
        {
            CorrelationId = Guid.NewGuid(), ApplicationId = app, RuleKey = ruleKey, Scope = "saida", Method = "GET",
            Endpoint = "/api/x", StartedAtUtc = inicio, StatusCode = 200,
            RequestPayload = new LogApiPayload { Content = "{}", OriginalLength = 2, Sha256 = CatalogoTeste.Sha }
        };
    }
}
