/*
 * Converts a batch of LogApiExchange records into EventoLogApi objects and hands each one to a
 * persistence delegate. By default that delegate is BoEventoLogApi.IncluirIdempotente for the
 * product given to the public constructor. The work runs synchronously, and PersistAsync returns
 * an already completed task once the loop ends. A MsgWarningException raised while mapping or
 * persisting one item is logged as a warning, and the loop moves on to the next item. Any other
 * exception stops the batch and propagates to the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IXTEREN.Acesso.BLL;
using IXTEREN.Acesso.DML;
using static IXTEREN.Acesso.DML.TiposAcesso;
using IXTEREN.Logs.Interfaces;

namespace IXTEREN.Acesso.Services
{
    /// <summary>
    /// Adapta exchanges transportáveis para a persistência de eventos de Log API do Acesso.
    /// </summary>
    public sealed class AcessoLogApiExchangeSink : ILogApiExchangeSink
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Assigned once by either constructor; PersistAsync discards whatever result it returns.
        /// </summary>
        private readonly Func<EventoLogApi, ResultadoInclusaoEventoLogApi> _persistir;

        public AcessoLogApiExchangeSink(TipoProduto produto)
        {
            var bo = new BoEventoLogApi(produto);
            _persistir = bo.IncluirIdempotente;
        }

        /// <summary>
        /// Lets code in the same assembly replace the persistence step, for example with a stub;
        /// rejecting null here means PersistAsync never has to check the delegate.
        /// </summary>
        internal AcessoLogApiExchangeSink(Func<EventoLogApi, ResultadoInclusaoEventoLogApi> persistir)
        {
            _persistir = persistir ?? throw new ArgumentNullException(nameof(persistir));
        }

        public Task PersistAsync(
            IReadOnlyCollection<IXTEREN.Logs.Models.LogApiExchange> exchanges,
            CancellationToken cancellationToken)
        {
            if (exchanges is null)
            {
                throw new ArgumentNullException(nameof(exchanges));
            }

            foreach (var exchange in exchanges)
            {
                // Cancellation is checked before each item, so items persisted before the token
                // fires stay persisted and the rest are never attempted.
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    var evento = Mapear(exchange);
                    _persistir(evento);
                }
                catch (Padrao.Exceptions.MsgWarningException exception)
                {
                    // The null-conditional accessors are needed because Mapear throws this same
                    // exception for a null entry; in that case every logged field is null.
                    Logger.Warn(
                        exception,
                        "Evento de Log API rejeitado. CorrelationId={0}; ApplicationId={1}; Escopo={2}; RuleKey={3}; Motivo={4}",
                        exchange?.CorrelationId,
                        exchange?.ApplicationId,
                        exchange?.Scope,
                        exchange?.RuleKey,
                        exception.Message);
                }
            }

            return Task.CompletedTask;
        }

        private static EventoLogApi Mapear(IXTEREN.Logs.Models.LogApiExchange exchange)
        {
            // Turning a null entry into a warning means it is logged and skipped rather than
            // ending the whole batch with a NullReferenceException.
            if (exchange is null)
            {
                throw new Padrao.Exceptions.MsgWarningException("O lote contém um evento de Log API nulo.");
            }

            // Optional texts become empty strings, while CorrelationId, RuleKey, Scope, Method and
            // Endpoint are copied as they are, nulls included.
            return new EventoLogApi
            {
                CorrelationId = exchange.CorrelationId,
                ApplicationId = exchange.ApplicationId ?? string.Empty,
                RuleKey = exchange.RuleKey,
                Escopo = exchange.Scope,
                Metodo = exchange.Method,
                Endpoint = exchange.Endpoint,
                DataInicioUtc = exchange.StartedAtUtc,
                DataConclusaoUtc = exchange.CompletedAtUtc,
                StatusCode = exchange.StatusCode,
                NumeroProposta = exchange.ProposalNumber,
                Usuario = exchange.UserName ?? string.Empty,
                TipoErro = exchange.ErrorType ?? string.Empty,
                MensagemErro = exchange.ErrorMessage ?? string.Empty,
                PayloadRequisicao = MapearPayload(exchange.RequestPayload),
                PayloadResposta = MapearPayload(exchange.ResponsePayload)
            };
        }

        private static PayloadEventoLogApi MapearPayload(IXTEREN.Logs.Models.LogApiPayload payload)
        {
            // A missing payload stays null on the event instead of becoming an empty payload
            // object.
            if (payload is null)
            {
                return null;
            }

            return new PayloadEventoLogApi
            {
                Conteudo = payload.Content,
                TamanhoOriginal = payload.OriginalLength,
                Truncado = payload.IsTruncated,
                Sha256 = payload.Sha256
            };
        }

    }
}
