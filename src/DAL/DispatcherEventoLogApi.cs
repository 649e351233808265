/*
 * Stores and reads Log API events, each made of one metadata row plus up to two payloads, one for
 * the request and one for the response. Incluir opens a transaction through
 * DispatcherTransacionalJD and inserts the event with an output parameter that returns its id. It
 * then inserts the payloads under that id before committing. Consultar loads one event with its
 * payloads by correlation id, while Pesquisar returns metadata only for the events that match a
 * filter. Dates are sent as UTC DateTime values and come back as DateTimeOffset with a zero
 * offset.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IXTEREN.Acesso.DML;

namespace IXTEREN.Acesso.DAL
{
    internal class DispatcherEventoLogApi : DispatcherBaseJD, IDispatcherEventoLogApi
    {
        private const string ProcEventoIncluir = "IXTEREN_SP_LOG_API_EVENTO_INCLUIR_V1";
        private const string ProcPayloadIncluir = "IXTEREN_SP_LOG_API_EVENTO_PAYLOAD_INCLUIR_V1";
        private const string ProcEventoConsultar = "IXTEREN_SP_LOG_API_EVENTO_CONSULTAR_V1";
        private const string ProcEventoPesquisar = "IXTEREN_SP_LOG_API_EVENTO_PESQUISAR_V1";

        public DispatcherEventoLogApi(TiposAcesso.TipoProduto produto) : base(produto)
        {
        }

        /// <summary>
        /// A second dispatcher is created and registered with the transactional dispatcher, and all
        /// three inserts run through it between BeginTrans and Commit. Any exception triggers
        /// Rollback and is rethrown with a bare throw, which keeps the original stack trace. The id
        /// is returned only after Commit succeeds.
        /// </summary>
        public long Incluir(EventoLogApi evento)
        {
            DispatcherTransacionalJD dispatcherTransacional = new DispatcherTransacionalJD(_tipoProdutoAcesso);
            DispatcherEventoLogApi dispatcher = new DispatcherEventoLogApi(_tipoProdutoAcesso);
            dispatcherTransacional.AddDispatcher(dispatcher);
            dispatcherTransacional.BeginTrans();

            try
            {
                long eventoId = dispatcher.IncluirEvento(evento);
                // IncluirPayload skips null payloads, so an event may end up with zero, one or two
                // payload rows. "R" and "S" are the direction codes that PreencherEvento later
                // reads back.
                dispatcher.IncluirPayload(eventoId, "R", evento.PayloadRequisicao);
                dispatcher.IncluirPayload(eventoId, "S", evento.PayloadResposta);
                dispatcherTransacional.Commit();
                return eventoId;
            }
            catch
            {
                dispatcherTransacional.Rollback();
                throw;
            }
        }

        public EventoLogApi Consultar(Guid correlationId)
        {
            // Uses the named overload so the correlation id is sent typed as DbType.Guid.
            string[] nomes = new string[] { "@CORRELATIONID" };
            object[] valores = new object[] { correlationId };
            DbType[] tipos = new DbType[] { DbType.Guid };
            DataSet resultado = AcessoTabelasJD.ObterRegistros(ProcEventoConsultar, nomes, valores, tipos);
            return PreencherEvento(resultado);
        }

        public IReadOnlyList<EventoLogApi> Pesquisar(FiltroEventoLogApi filtro)
        {
            // UtcDateTime normalizes the offsets, so a start of 10:00 at -03:00 is sent as 13:00.
            // Only NumeroProposta and StatusCode go through TratarValoresNulos; the other values
            // are passed as they are.
            object[] parametros = new object[]
            {
                filtro.DataInicioUtc.UtcDateTime,
                filtro.DataFinalUtc.UtcDateTime,
                filtro.ApplicationId,
                filtro.RuleKey,
                filtro.Endpoint,
                TratarValoresNulos(filtro.NumeroProposta),
                TratarValoresNulos(filtro.StatusCode),
                filtro.Limite
            };

            DataSet resultado = AcessoTabelasJD.ObterRegistros(ProcEventoPesquisar, ref parametros);
            List<EventoLogApi> eventos = new List<EventoLogApi>();

            // With no result set the method returns an empty list, not null. Rows carry metadata
            // only, and their payloads are left unset.
            if (resultado == null || resultado.Tables.Count == 0)
            {
                return eventos;
            }

            foreach (DataRow linha in resultado.Tables[0].Rows)
            {
                eventos.Add(PreencherMetadados(linha));
            }

            return eventos;
        }

        /// <summary>
        /// Returns null when the DataSet is null, has fewer than two tables or has no event row.
        /// Only the first row of table 0 is used as the event.
        /// </summary>
        internal static EventoLogApi PreencherEvento(DataSet resultado)
        {
            if (resultado == null || resultado.Tables.Count < 2 || resultado.Tables[0].Rows.Count == 0)
            {
                return null;
            }

            EventoLogApi evento = PreencherMetadados(resultado.Tables[0].Rows[0]);
            foreach (DataRow linha in resultado.Tables[1].Rows)
            {
                // LEPTAMANHOORIGINAL and LEPTRUNCADO are converted directly, so a DBNull in either
                // raises InvalidCastException. The text columns fall back to empty strings through
                // Texto.
                PayloadEventoLogApi payload = new PayloadEventoLogApi
                {
                    Conteudo = Texto(linha, "LEPCONTEUDO"),
                    TamanhoOriginal = Convert.ToInt32(linha["LEPTAMANHOORIGINAL"]),
                    Truncado = Convert.ToBoolean(linha["LEPTRUNCADO"]),
                    Sha256 = Texto(linha, "LEPSHA256")
                };

                // Direction "R" in any letter case goes to the request payload, and every other
                // value, "S" included, goes to the response. When two rows share a direction, the
                // later row replaces the earlier one.
                if (string.Equals(Texto(linha, "LEPDIRECAO"), "R", StringComparison.OrdinalIgnoreCase))
                {
                    evento.PayloadRequisicao = payload;
                }
                else
                {
                    evento.PayloadResposta = payload;
                }
            }

            return evento;
        }

        private static EventoLogApi PreencherMetadados(DataRow linha)
        {
            // LAECORRELATIONID is cast straight to Guid, so that column must come back typed as a
            // Guid. Nullable columns go through the helpers, which turn DBNull into null or an
            // empty string.
            return new EventoLogApi
            {
                Id = Convert.ToInt64(linha["LAEID"]),
                CorrelationId = (Guid)linha["LAECORRELATIONID"],
                ApplicationId = Convert.ToString(linha["LAEAPPLICATIONID"]),
                RuleKey = Convert.ToString(linha["LAERULEKEY"]),
                Escopo = Convert.ToString(linha["LAESCOPO"]),
                Metodo = Convert.ToString(linha["LAEMETODO"]),
                Endpoint = Convert.ToString(linha["LAEENDPOINT"]),
                DataInicioUtc = DataOffsetUtc(linha, "LAEDTINICIOUTC"),
                DataConclusaoUtc = DataOffsetNullable(linha, "LAEDTCONCLUSAOUTC"),
                StatusCode = InteiroNullable(linha, "LAESTATUSCODE"),
                NumeroProposta = InteiroNullable(linha, "LAENRPROPOSTA"),
                Usuario = Texto(linha, "LAEUSUARIO"),
                TipoErro = Texto(linha, "LAETIPOERRO"),
                MensagemErro = Texto(linha, "LAEMENSAGEMERRO")
            };
        }

        private long IncluirEvento(EventoLogApi evento)
        {
            // The names, values, types and directions arrays are matched by index, with 14 entries
            // each. A new parameter has to be inserted at the same position in all four. @EVENTOID
            // is last and is the only Output parameter.
            string[] nomes = new string[]
            {
                "@CORRELATIONID",
                "@APPLICATIONID",
                "@RULEKEY",
                "@ESCOPO",
                "@METODO",
                "@ENDPOINT",
                "@DTINICIOUTC",
                "@DTCONCLUSAOUTC",
                "@STATUSCODE",
                "@NRPROPOSTA",
                "@USUARIO",
                "@TIPOERRO",
                "@MENSAGEMERRO",
                "@EVENTOID"
            };

            // The trailing 0L holds the place of the output id. DataConclusaoUtc is converted to a
            // UTC DateTime only when it has a value.
            object[] valores =
            {
                evento.CorrelationId,
                evento.ApplicationId,
                evento.RuleKey,
                evento.Escopo,
                evento.Metodo,
                evento.Endpoint,
                evento.DataInicioUtc.UtcDateTime,
                TratarValoresNulos(evento.DataConclusaoUtc.HasValue ? (DateTime?)evento.DataConclusaoUtc.Value.UtcDateTime : null),
                TratarValoresNulos(evento.StatusCode),
                TratarValoresNulos(evento.NumeroProposta),
                evento.Usuario,
                evento.TipoErro,
                evento.MensagemErro,
                0L
            };

            DbType[] tipos =
            {
                DbType.Guid,
                DbType.String,
                DbType.String,
                DbType.String,
                DbType.String,
                DbType.String,
                DbType.DateTime,
                DbType.DateTime,
                DbType.Int32,
                DbType.Int32,
                DbType.String,
                DbType.String,
                DbType.String,
                DbType.Int64
            };

            ParameterDirection[] direcoes =
            {
                ParameterDirection.Input, ParameterDirection.Input, ParameterDirection.Input,
                ParameterDirection.Input, ParameterDirection.Input, ParameterDirection.Input,
                ParameterDirection.Input, ParameterDirection.Input, ParameterDirection.Input,
                ParameterDirection.Input, ParameterDirection.Input, ParameterDirection.Input,
                ParameterDirection.Input, ParameterDirection.Output
            };

            AcessoTabelasJD.ExecutarRequisicao(ProcEventoIncluir, nomes, ref valores, tipos, direcoes);
            // The last slot of the array passed by ref holds the new event id once
            // ExecutarRequisicao has run.
            return Convert.ToInt64(valores[valores.Length - 1]);
        }

        private void IncluirPayload(long eventoId, string direcao, PayloadEventoLogApi payload)
        {
            if (payload == null)
            {
                return;
            }

            object[] parametros = new object[]
            {
                eventoId,
                direcao,
                payload.Conteudo,
                payload.TamanhoOriginal,
                payload.Truncado,
                payload.Sha256
            };

            AcessoTabelasJD.ExecutarRequisicao(ProcPayloadIncluir, ref parametros);
        }

        private static string Texto(DataRow linha, string coluna)
        {
            return linha[coluna] == DBNull.Value ? string.Empty : Convert.ToString(linha[coluna]);
        }

        private static int? InteiroNullable(DataRow linha, string coluna)
        {
            return linha[coluna] == DBNull.Value ? (int?)null : Convert.ToInt32(linha[coluna]);
        }

        private static DateTimeOffset? DataOffsetNullable(DataRow linha, string coluna)
        {
            return linha[coluna] == DBNull.Value ? (DateTimeOffset?)null : DataOffsetUtc(linha, coluna);
        }

        /// <summary>
        /// SpecifyKind marks the stored value as UTC without shifting it, so a stored 13:00 becomes
        /// 13:00 +00:00 whatever the server's time zone.
        /// </summary>
        private static DateTimeOffset DataOffsetUtc(DataRow linha, string coluna)
        {
            return new DateTimeOffset(DateTime.SpecifyKind(Convert.ToDateTime(linha[coluna]), DateTimeKind.Utc));
        }
    }
}
