/*
 * Validates, normalizes and stores Log API events, and searches them back. Persistence goes
 * through an event dispatcher and rule lookup through a catalog dispatcher. Every write first runs
 * Validar and then Normalizar on the caller's own object, so the event is trimmed and case-folded
 * in place before it reaches the dispatcher. IncluirIdempotente also looks the event up by
 * CorrelationId: a repeat returns the stored Id, while a new event must match an active catalog
 * rule, whose canonical key replaces any alias that was sent. Pesquisar checks and clamps a filter
 * the same way before querying, and every rejection is a MsgWarningException with a user-facing
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using IXTEREN.Acesso.DAL;
using IXTEREN.Acesso.DML;
using static IXTEREN.Acesso.DML.TiposAcesso;

namespace IXTEREN.Acesso.BLL
{
    public class BoEventoLogApi
    {
        /// <summary>
        /// Maximum lengths are counted after trimming, so surrounding whitespace never makes a
        /// value fail; Validar applies each limit to the matching event field.
        /// </summary>
        private const int TamanhoMaximoApplicationId = 100;
        private const int TamanhoMaximoRuleKey = 200;
        private const int TamanhoMaximoEscopo = 50;
        private const int TamanhoMaximoMetodo = 20;
        private const int TamanhoMaximoEndpoint = 1000;
        private const int TamanhoMaximoUsuario = 100;
        private const int TamanhoMaximoTipoErro = 500;

        /// <summary>
        /// Accepts exactly 64 hexadecimal characters in either case; ValidarPayload trims before
        /// matching, and NormalizarPayload later lowercases the stored hash.
        /// </summary>
        private static readonly Regex Sha256Regex = new Regex(
            "^[A-Fa-f0-9]{64}$",
            RegexOptions.CultureInvariant);

        private readonly IDispatcherEventoLogApi _dispatcher;
        /// <summary>
        /// May be null when the single-dispatcher constructor is used; only IncluirIdempotente and
        /// EncontrarRegra use it, and IncluirIdempotente refuses to run without it.
        /// </summary>
        private readonly IDispatcherCatalogoLogApi _dispatcherCatalogo;

        public BoEventoLogApi(TipoProduto produto)
            : this(
                new DispatcherEventoLogApi(produto),
                new DispatcherCatalogoLogApi(produto))
        {
        }

        /// <summary>
        /// Leaves the catalog dispatcher unset, so an instance built this way supports Incluir,
        /// Consultar and Pesquisar, but IncluirIdempotente throws InvalidOperationException.
        /// </summary>
        internal BoEventoLogApi(IDispatcherEventoLogApi dispatcher)
            : this(dispatcher, null)
        {
        }

        internal BoEventoLogApi(IDispatcherEventoLogApi dispatcher, IDispatcherCatalogoLogApi dispatcherCatalogo)
        {
            _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            _dispatcherCatalogo = dispatcherCatalogo;
        }

        public long Incluir(EventoLogApi evento)
        {
            // Validar must run before Normalizar, because Normalizar trims required fields and
            // payload hashes without null checks and relies on Validar having rejected missing
            // values.
            Validar(evento);
            Normalizar(evento);
            // No catalog check and no duplicate check happen here: any rule key and any
            // CorrelationId, repeated or not, go straight to the dispatcher.
            return _dispatcher.Incluir(evento);
        }

        public ResultadoInclusaoEventoLogApi IncluirIdempotente(EventoLogApi evento)
        {
            if (_dispatcherCatalogo == null)
            {
                throw new InvalidOperationException("O dispatcher de catálogo não foi configurado.");
            }

            Validar(evento);
            Normalizar(evento);

            // The lookup runs after normalization, so the stored event is compared against
            // trimmed, case-folded values.
            var existente = _dispatcher.Consultar(evento.CorrelationId);
            if (existente != null)
            {
                ValidarMesmaAplicacaoEEscopo(existente, evento);

                // A different key can still name the same rule. The incoming key is resolved
                // through the catalog, aliases included, and is accepted only if it maps to the
                // stored canonical key. For example, a stored RuleKey "k1" and an incoming
                // "k1-old" listed as an alias of "k1" returns the existing Id, while an unknown or
                // unrelated key throws.
                if (!string.Equals(existente.RuleKey, evento.RuleKey, StringComparison.OrdinalIgnoreCase))
                {
                    var regraRecebida = EncontrarRegra(evento);
                    if (regraRecebida == null ||
                        !string.Equals(regraRecebida.RuleKey, existente.RuleKey, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new Padrao.Exceptions.MsgWarningException(
                            "A correlação informada já pertence a outro evento de Log API.");
                    }
                }

                // A repeat is answered with the stored Id and JaExistente set to true; the
                // incoming event is not written, and the rule status is not rechecked on this
                // path.
                return new ResultadoInclusaoEventoLogApi
                {
                    Id = existente.Id,
                    JaExistente = true
                };
            }

            var regra = EncontrarRegra(evento);
            if (regra == null)
            {
                throw new Padrao.Exceptions.MsgWarningException(
                    "A regra de Log API informada não existe no catálogo da aplicação.");
            }

            // Only a rule whose Status equals "A", ignoring case, may receive new events; any
            // other value is reported as obsolete.
            if (!string.Equals(regra.Status, "A", StringComparison.OrdinalIgnoreCase))
            {
                throw new Padrao.Exceptions.MsgWarningException("A regra de Log API informada está obsoleta.");
            }

            // The sent key, which may be an alias, is replaced by the catalog's canonical key, so
            // later retries are compared against the canonical key stored here.
            evento.RuleKey = regra.RuleKey;

            return new ResultadoInclusaoEventoLogApi
            {
                Id = _dispatcher.Incluir(evento),
                JaExistente = false
            };
        }

        public EventoLogApi Consultar(Guid correlationId)
        {
            // Guid.Empty is rejected here, as in Validar, before any dispatcher call.
            if (correlationId == Guid.Empty)
            {
                throw new Padrao.Exceptions.MsgWarningException("Informe a correlação do evento de Log API.");
            }

            return _dispatcher.Consultar(correlationId);
        }

        public IReadOnlyList<EventoLogApi> Pesquisar(FiltroEventoLogApi filtro)
        {
            if (filtro == null)
            {
                throw new Padrao.Exceptions.MsgWarningException("Informe os filtros da pesquisa de Log API.");
            }

            // default(DateTimeOffset) counts as a missing date, so both bounds are mandatory.
            if (filtro.DataInicioUtc == default(DateTimeOffset) ||
                filtro.DataFinalUtc == default(DateTimeOffset))
            {
                throw new Padrao.Exceptions.MsgWarningException("Informe o período da pesquisa de Log API.");
            }

            // The filter object is changed in place: bounds are converted to UTC, Limite is
            // clamped and texts are trimmed, so the caller sees the adjusted values after the
            // call.
            filtro.DataInicioUtc = filtro.DataInicioUtc.ToUniversalTime();
            filtro.DataFinalUtc = filtro.DataFinalUtc.ToUniversalTime();

            if (filtro.DataFinalUtc < filtro.DataInicioUtc)
            {
                throw new Padrao.Exceptions.MsgWarningException("A data final não pode ser anterior à data inicial.");
            }

            // The span may be up to exactly 31 days: a range of 31 days passes, while 31 days and
            // one second throws.
            if (filtro.DataFinalUtc - filtro.DataInicioUtc > TimeSpan.FromDays(31))
            {
                throw new Padrao.Exceptions.MsgWarningException("O período máximo da pesquisa de Log API é de 31 dias.");
            }

            if (filtro.NumeroProposta.HasValue && filtro.NumeroProposta.Value <= 0)
            {
                throw new Padrao.Exceptions.MsgWarningException("O número da proposta deve ser maior que zero.");
            }

            if (filtro.StatusCode.HasValue && (filtro.StatusCode.Value < 100 || filtro.StatusCode.Value > 599))
            {
                throw new Padrao.Exceptions.MsgWarningException("O status HTTP deve estar entre 100 e 599.");
            }

            // Zero or a negative value falls back to 200, and larger values are capped at 500:
            // Limite 0 gives 200, 50 stays 50, and 800 becomes 500.
            filtro.Limite = filtro.Limite <= 0 ? 200 : Math.Min(filtro.Limite, 500);
            // Null text filters become empty strings, so the dispatcher never receives null for
            // them.
            filtro.ApplicationId = filtro.ApplicationId?.Trim() ?? string.Empty;
            filtro.RuleKey = filtro.RuleKey?.Trim() ?? string.Empty;
            filtro.Endpoint = filtro.Endpoint?.Trim() ?? string.Empty;

            return _dispatcher.Pesquisar(filtro);
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure throws, so each call reports only one
        /// message.
        /// </summary>
        private static void Validar(EventoLogApi evento)
        {
            if (evento == null)
            {
                throw new Padrao.Exceptions.MsgWarningException("Informe o evento de Log API.");
            }

            if (evento.CorrelationId == Guid.Empty)
            {
                throw new Padrao.Exceptions.MsgWarningException("Informe a correlação do evento de Log API.");
            }

            // Required fields must contain a non-whitespace character and fit their limit after
            // trimming; Usuario and TipoErro may be null or blank.
            ValidarTextoObrigatorio(evento.ApplicationId, TamanhoMaximoApplicationId, "identificador da aplicação");
            ValidarTextoObrigatorio(evento.RuleKey, TamanhoMaximoRuleKey, "chave da regra");
            ValidarTextoObrigatorio(evento.Escopo, TamanhoMaximoEscopo, "escopo");
            ValidarTextoObrigatorio(evento.Metodo, TamanhoMaximoMetodo, "método");
            ValidarTextoObrigatorio(evento.Endpoint, TamanhoMaximoEndpoint, "endpoint");
            ValidarTextoOpcional(evento.Usuario, TamanhoMaximoUsuario, "usuário");
            ValidarTextoOpcional(evento.TipoErro, TamanhoMaximoTipoErro, "tipo do erro");

            if (evento.DataInicioUtc == default(DateTimeOffset))
            {
                throw new Padrao.Exceptions.MsgWarningException("Informe a data de início do evento de Log API.");
            }

            // The conclusion is optional, but when present it may equal the start and must not
            // precede it; DateTimeOffset compares instants, whatever the offsets.
            if (evento.DataConclusaoUtc.HasValue && evento.DataConclusaoUtc.Value < evento.DataInicioUtc)
            {
                throw new Padrao.Exceptions.MsgWarningException("A conclusão do evento de Log API não pode ser anterior ao início.");
            }

            if (evento.StatusCode.HasValue && (evento.StatusCode.Value < 100 || evento.StatusCode.Value > 599))
            {
                throw new Padrao.Exceptions.MsgWarningException("O status HTTP do evento de Log API deve estar entre 100 e 599.");
            }

            if (evento.NumeroProposta.HasValue && evento.NumeroProposta.Value <= 0)
            {
                throw new Padrao.Exceptions.MsgWarningException("O número da proposta do evento de Log API deve ser maior que zero.");
            }

            ValidarPayload(evento.PayloadRequisicao, "requisição");
            ValidarPayload(evento.PayloadResposta, "resposta");
        }

        private static void ValidarPayload(PayloadEventoLogApi payload, string origem)
        {
            if (payload == null)
            {
                return;
            }

            // A null Conteudo counts as length 0. The original size must be at least the preserved
            // length, and strictly larger when Truncado is set. With 10 preserved characters,
            // TamanhoOriginal 8 fails, 10 passes only if the payload is not truncated, and 12
            // passes either way.
            var tamanhoConteudo = payload.Conteudo?.Length ?? 0;
            if (payload.TamanhoOriginal < tamanhoConteudo)
            {
                throw new Padrao.Exceptions.MsgWarningException(
                    "O tamanho original do payload de " + origem +
                    " não pode ser menor que o conteúdo preservado.");
            }

            if (payload.Truncado && payload.TamanhoOriginal <= tamanhoConteudo)
            {
                throw new Padrao.Exceptions.MsgWarningException(
                    "O payload de " + origem +
                    " marcado como truncado deve possuir tamanho original maior que o conteúdo preservado.");
            }

            // The hash is mandatory whenever a payload object is present, even when its content is
            // empty.
            if (string.IsNullOrWhiteSpace(payload.Sha256) ||
                !Sha256Regex.IsMatch(payload.Sha256.Trim()))
            {
                throw new Padrao.Exceptions.MsgWarningException(
                    "Informe um hash SHA-256 válido para o payload de " + origem + ".");
            }
        }

        private static void ValidarTextoObrigatorio(string valor, int tamanhoMaximo, string campo)
        {
            if (string.IsNullOrWhiteSpace(valor))
            {
                throw new Padrao.Exceptions.MsgWarningException("Informe o " + campo + " do evento de Log API.");
            }

            ValidarTextoOpcional(valor, tamanhoMaximo, campo);
        }

        private static void ValidarTextoOpcional(string valor, int tamanhoMaximo, string campo)
        {
            // A null value gives a null length, the comparison is false, and so null passes;
            // ValidarTextoObrigatorio relies on its own whitespace check to require presence.
            if (valor?.Trim().Length > tamanhoMaximo)
            {
                throw new Padrao.Exceptions.MsgWarningException(
                    $"O {campo} do evento de Log API deve possuir no máximo {tamanhoMaximo} caracteres.");
            }
        }

        private static void Normalizar(EventoLogApi evento)
        {
            // Usuario, TipoErro and MensagemErro become empty strings instead of null. Escopo is
            // stored in lowercase and Metodo in uppercase, so stored values and later comparisons
            // do not depend on the caller's casing.
            evento.ApplicationId = evento.ApplicationId.Trim();
            evento.RuleKey = evento.RuleKey.Trim();
            evento.Escopo = evento.Escopo.Trim().ToLowerInvariant();
            evento.Metodo = evento.Metodo.Trim().ToUpperInvariant();
            evento.Endpoint = evento.Endpoint.Trim();
            evento.Usuario = evento.Usuario?.Trim() ?? string.Empty;
            evento.TipoErro = evento.TipoErro?.Trim() ?? string.Empty;
            evento.MensagemErro = evento.MensagemErro ?? string.Empty;
            evento.DataInicioUtc = evento.DataInicioUtc.ToUniversalTime();
            evento.DataConclusaoUtc = evento.DataConclusaoUtc?.ToUniversalTime();

            NormalizarPayload(evento.PayloadRequisicao);
            NormalizarPayload(evento.PayloadResposta);
        }

        private static void NormalizarPayload(PayloadEventoLogApi payload)
        {
            if (payload == null)
            {
                return;
            }

            payload.Conteudo = payload.Conteudo ?? string.Empty;
            // Trimming without a null check relies on ValidarPayload having already required a
            // hash for any non-null payload.
            payload.Sha256 = payload.Sha256.Trim().ToLowerInvariant();
        }

        private RegraCatalogoLogApi EncontrarRegra(EventoLogApi evento)
        {
            // The catalog is fetched for the event's ApplicationId, and a rule must also match
            // that id. The event key may equal either the rule's RuleKey or one of its Aliases,
            // all ignoring case. The first match wins, and null means no rule was found.
            var catalogo = _dispatcherCatalogo.Consultar(evento.ApplicationId, true);

            return catalogo.Regras.FirstOrDefault(item =>
                string.Equals(item.ApplicationId, evento.ApplicationId, StringComparison.OrdinalIgnoreCase) &&
                (string.Equals(item.RuleKey, evento.RuleKey, StringComparison.OrdinalIgnoreCase) ||
                 item.Aliases.Any(alias => string.Equals(alias, evento.RuleKey, StringComparison.OrdinalIgnoreCase))));
        }

        private static void ValidarMesmaAplicacaoEEscopo(EventoLogApi existente, EventoLogApi recebido)
        {
            // Rejects a CorrelationId reused by a different application or scope; other fields
            // such as Endpoint or MensagemErro are not compared.
            if (!string.Equals(existente.ApplicationId, recebido.ApplicationId, StringComparison.OrdinalIgnoreCase) ||
                !string.Equals(existente.Escopo, recebido.Escopo, StringComparison.OrdinalIgnoreCase))
            {
                throw new Padrao.Exceptions.MsgWarningException(
                    "A correlação informada já pertence a outro evento de Log API.");
            }
        }
    }
}
