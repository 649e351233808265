/*
 * Writes and reads logs of external API requests and responses and of webhooks, and maintains the
 * per-endpoint log-level rules, all through stored procedures called via AcessoTabelasJD from the
 * DispatcherBaseJD base. Most methods pass a positional object array whose order must match the
 * procedure's parameters. The webhook insert and update methods instead pass parallel arrays of
 * names, DbTypes and directions. IncluirLogRequest and IncluirLogWebHook return an int read back
 * from the last array slot after the call. The rule methods delete rows and then reinsert them,
 * and both rule queries map rows back through PreencherRegraApi.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IXTEREN.Acesso.DML;
using IXTEREN.Padrao.Interfaces;
using IXTEREN.Padrao.Log;

namespace IXTEREN.Acesso.DAL
{
    internal class DispatcherLogAPI : DispatcherBaseJD
    {
        private const string PROC_LOGAPI_INCLUIR = "IXTEREN_SP_LOGAPI_INCLUIR";

        private const string PROC_LOGAPIEXT_REQUEST_INCLUIR = "IXTEREN_SP_LOGAPIEXT_REQUEST_INCLUIR";

        private const string PROC_LOGAPIEXT_RESPONSE_INCLUIR = "IXTEREN_SP_LOGAPIEXT_RESPONSE_INCLUIR";
        private const string PROC_LOGAPIEXT_CONSULTAR = "IXTEREN_SP_LOGAPIEXT_CONSULTAR_V2";
        private const string PROC_LOGWEBHOOK_INCLUIR = "IXTEREN_SP_LOG_WEBHOOK_INCLUIR_V1";
        private const string PROC_LOGWEBHOOK_ALTERAR_NRPROP = "IXTEREN_SP_LOG_WEBHOOK_ALTERAR_NRPROP";
        private const string PROC_LOGWEBHOOK_CONSULTAR_NRPROP = "IXTEREN_SP_LOG_WEBHOOK_CONSULTAR_NRPROP_V1";
        private const string PROC_LOGWEBHOOK_CONSULTAR_IDREQ = "IXTEREN_SP_LOG_WEBHOOK_CONSULTAR_IDREQ";

        private const string PROC_LOGAPIEXT_REQUEST_GERAR_ID = "IXTEREN_SP_LOGAPIEXT_GERAR_ID_V1";

        private const string PROC_LOGAPIEXT_REQUEST_ATUALIZAR = "IXTEREN_SP_LOGAPIEXT_REQUEST_ATUALIZAR_V2";

        private const string PROC_PARAMETROS_LOG_CONSULTAR = "IXTEREN_SP_PARAMETROS_LOG_CONSULTAR_V5";

        private const string PROC_PARAMETROS_LOG_ALTERAR_NIVEL = "IXTEREN_SP_PARAMETROS_LOG_ALTERAR_NIVEL_V1";

        private const string PROC_PARAMETROS_LOG_EXCLUIR = "IXTEREN_SP_PARAMETROS_LOG_EXCLUIR_V2";

        private const string PROC_PARAMETROS_LOG_INCLUIR = "IXTEREN_SP_PARAMETROS_LOG_INCLUIR_V2";

        private const string PROC_LOGAPIEXT_CONSULTAR_REQUEST_ID = "IXTEREN_SP_LOGAPIEXT_CONSULTAR_REQUEST_ID_V1";

        private const string PROC_LOGAPIEXT_CONSULTAR_RESPONSE_ID = "IXTEREN_SP_LOGAPIEXT_CONSULTAR_RESPONSE_ID_V1";

        public DispatcherLogAPI(TiposAcesso.TipoProduto pTipoAcessoProduto)
            : base(pTipoAcessoProduto)
        {
        }

        public void IncluirLogAPI(int pNumeroProposta, string pLoginUsuario, string pXML)
        {
            // The second slot is always a literal 0. The timestamp is DateTime.Now, the
            // application server's local clock, not a value supplied by the caller.
            var objParametrosFunc = new Object[] { pNumeroProposta, 0, pLoginUsuario, DateTime.Now, pXML };
            AcessoTabelasJD.ExecutarRequisicao(PROC_LOGAPI_INCLUIR, ref objParametrosFunc);

        }

        public int IncluirLogRequest(int pNumeroProposta, string pEndPoint, string pMethod, string pLoginUsuario, string pBody)
        {
            // The trailing 0 fills the procedure's last parameter slot. The array is passed by
            // ref, so the call can replace that value, and the return statement reads the same
            // slot back.
            var parametros = new object[]
            {
                pNumeroProposta,
                pEndPoint,
                pMethod,
                DateTime.Now,
                pLoginUsuario,
                pBody,
                0
            };

            AcessoTabelasJD.ExecutarRequisicao(PROC_LOGAPIEXT_REQUEST_INCLUIR, ref parametros);
            // Reads the last element rather than a fixed index, so inputs added before it keep
            // this working as long as the returned slot stays last. If the slot is left at 0 the
            // method returns 0; a DBNull there would make Convert.ToInt32 throw.
            return Convert.ToInt32(parametros[parametros.Length - 1]);
        }

        public void IncluirLogResponse(int pIdRequisicao, int pStatusCode, string pBody)
        {
            // Positional order: request id, local timestamp, status code, body. Nothing is read
            // back after the call.
            var parametros = new object[]
            {
                pIdRequisicao,
                DateTime.Now,
                pStatusCode,
                pBody
            };

            AcessoTabelasJD.ExecutarRequisicao(PROC_LOGAPIEXT_RESPONSE_INCLUIR, ref parametros);
        }

        public int IncluirLogWebHook(int pNumeroProposta, string pEndPoint, string pBody, string pWebHookType, string pKey)
        {
            // Index i of the names, values, types and directions arrays together describe one
            // parameter, so all four arrays must be edited together. @IDREQ is the only Output and
            // sits last, which the return statement relies on.
            string[] pNomeParametros = { "@NRPROP", "@ENDPOINT", "@DATAEHORA", "@BODY", "@WHTYPE", "@WHKEY", "@IDREQ" };
            var parametros = new object[] { pNumeroProposta, pEndPoint, DateTime.Now, pBody, pWebHookType, pKey, 0 };
            var tipoParametros = new[] { DbType.Int32, DbType.String, DbType.DateTime, DbType.String, DbType.String, DbType.String, DbType.Int32 };
            var direcoesParametros = new[] { ParameterDirection.Input, ParameterDirection.Input, ParameterDirection.Input, ParameterDirection.Input, ParameterDirection.Input, ParameterDirection.Input, ParameterDirection.Output };
            AcessoTabelasJD.ExecutarRequisicao(PROC_LOGWEBHOOK_INCLUIR, pNomeParametros, ref parametros, tipoParametros, direcoesParametros);
            return Convert.ToInt32(parametros[parametros.Length - 1]);
        }

        /// <summary>
        /// Same typed overload as the webhook insert, with two Input Int32 parameters and no output
        /// to read back.
        /// </summary>
        public void LogWebHookAlterarNroProposta(int pIDRequisicao, int pNumeroProposta)
        {
            string[] pNomeParametros = { "@IDREQ", "@NRPROP" };
            var parametrosIn = new object[] { pIDRequisicao, pNumeroProposta };
            var tipoParametros = new[] { DbType.Int32, DbType.Int32 };
            var direcoesParametros = new[] { ParameterDirection.Input, ParameterDirection.Input };
            AcessoTabelasJD.ExecutarRequisicao(PROC_LOGWEBHOOK_ALTERAR_NRPROP, pNomeParametros, ref parametrosIn, tipoParametros, direcoesParametros);
        }


        public DataSet ConsultarLogApiExterna(DateTime pDataInicio, DateTime pDataFinal, string pEndPoint, int pNumeroProposta)
        {
            // All four filters are passed unchanged, in the order the procedure expects, and the
            // raw DataSet is returned without mapping.
            var parametros = new object[] 
            {                                                                                  
                pDataInicio,
                pDataFinal,
                pEndPoint,
                pNumeroProposta
            };

            return AcessoTabelasJD.ObterRegistros(PROC_LOGAPIEXT_CONSULTAR, ref parametros);
        }


        public DataSet ConsultarLogWebHookProposta(int pNumeroProposta, string pTipoWebHook, string pKey)
        {
            var parametros = new object[]
            {
                pNumeroProposta,
                pTipoWebHook,
                pKey
            };

            // Returns the raw DataSet for the proposal, webhook type and key, leaving column
            // mapping to the caller.
            return AcessoTabelasJD.ObterRegistros(PROC_LOGWEBHOOK_CONSULTAR_NRPROP, ref parametros);
        }

        public LogWebHook ConsultarLogWebHookIDRequisicao(int pIDRequisicao)
        {
            var parametros = new object[]
            {
                pIDRequisicao
            };

            // Returns null when the first table has no rows. Only the first row is mapped if
            // several come back.
            var ds = AcessoTabelasJD.ObterRegistros(PROC_LOGWEBHOOK_CONSULTAR_IDREQ, ref parametros);
            LogWebHook resultado = null;
            if (ds.Tables[0].Rows.Count > 0)
            {
                DataRow dr = ds.Tables[0].Rows[0];
                // Convert.ToString turns a DBNull into an empty string. A DBNull in LWIDREQ,
                // LWNRPROP or LWDTRET makes Convert.ToInt32 or Convert.ToDateTime throw instead.
                resultado = new LogWebHook()
                {
                    IDRequisicao = Convert.ToInt32(dr["LWIDREQ"]),
                    NumeroProposta = Convert.ToInt32(dr["LWNRPROP"]),
                    EndPoint = Convert.ToString(dr["LWENDPOINT"]),
                    DataRequisicao = Convert.ToDateTime(dr["LWDTRET"]),
                    Body = Convert.ToString(dr["LWBODY"])
                };
            }

            return resultado;
        }

        public int GerarIDRequest()
        {
            var parametros = new object[0];
            // Returns the int result of ExecutarRequisicao itself, not an array slot, because no
            // parameters are sent.
            return AcessoTabelasJD.ExecutarRequisicao(PROC_LOGAPIEXT_REQUEST_GERAR_ID, ref parametros);
        }

        public string RetornaConfiguracoesDatabase()
        {
            // Returns the procedure-name constant itself; no database call is made.
            return PROC_LOGAPIEXT_REQUEST_ATUALIZAR;
        }

       public void AtualizarRegrasPorAPIGroup(IEnumerable<IRegraLogApi> pRegrasLogApi)
       {
            // The group is the text before the first '.' of each Endpoint: "Cliente.Consultar" and
            // "Cliente.Incluir" both give "Cliente", and an endpoint with no dot is its own group.
            // A null Endpoint throws here.
            var apiGroups = pRegrasLogApi.Select(r => r.Endpoint.Split('.')[0]).Distinct().ToList();
            foreach(var ApiGroup in apiGroups)
            {
                var parametros = new object[]
                {
                    ApiGroup
                };
                // Each group's stored rules are deleted before that group's rules are reinserted.
                // Groups absent from the input are never deleted, so their stored rules stay as
                // they were.
                AcessoTabelasJD.ExecutarRequisicao(PROC_PARAMETROS_LOG_EXCLUIR, ref parametros);

                // Inserts only the rules of the current group, so no group is inserted twice.
                foreach (var regraApi in pRegrasLogApi.Where(r => r.Endpoint.Split('.')[0] == ApiGroup))
                {
                    var paramRequisicao = new object[]
                    {
                        regraApi.Nivel,
                        regraApi.Endpoint
                    };
                    AcessoTabelasJD.ExecutarRequisicao(PROC_PARAMETROS_LOG_INCLUIR, ref paramRequisicao);
                }
            }
       }

        public void AtualizarRegras(IEnumerable<IRegraLogApi> pRegrasLogApi)
        {
            var parametrosExcluir = new object[]
            {
                string.Empty
            };
            // Sends string.Empty as the single argument where the per-group method sends a group
            // name, then inserts every given rule. An empty input therefore results in the delete
            // call alone.
            AcessoTabelasJD.ExecutarRequisicao(PROC_PARAMETROS_LOG_EXCLUIR, ref parametrosExcluir);

            foreach (var regraApi in pRegrasLogApi)
            {
                var parametrosInserir = new object[]
                {
                    regraApi.Nivel,
                    regraApi.Endpoint
                };
                AcessoTabelasJD.ExecutarRequisicao(PROC_PARAMETROS_LOG_INCLUIR, ref parametrosInserir);
            }
        }

        public List<IRegraLogApi> ConsultarRegras()
        {
            var parametrosConsultarTodos = new object[]
            {
                string.Empty
            };

            // Uses the same procedure as ConsultarRegra, with string.Empty in place of a rule
            // name.
            var dataSet = AcessoTabelasJD.ObterRegistros(PROC_PARAMETROS_LOG_CONSULTAR, ref parametrosConsultarTodos);

            // Null is returned only for a missing DataSet or Tables collection. An empty first
            // table yields an empty list, not null.
            if (dataSet == null || dataSet.Tables == null)
            {
                return null;
            }

            var resultado = new List<IRegraLogApi>();

            foreach (DataRow dr in dataSet.Tables[0].Rows)
            {
                resultado.Add(PreencherRegraApi(dr));
            }

            return resultado;
        }

        internal void AlterarNivelRegra(string nomeRegra, int nivel)
        {
            var parametrosAlterar = new object[]
            {
                nomeRegra,
                nivel
            };
            // Sends the rule name and the new level as positional parameters, in that order.
            AcessoTabelasJD.ExecutarRequisicao(PROC_PARAMETROS_LOG_ALTERAR_NIVEL, ref parametrosAlterar);
        }

        public string ConsultarLogApiExternaRequest(int pId)
        {
            var parametrosFunc = new object[]
            {
                pId
            };

            var ds = AcessoTabelasJD.ObterRegistros(PROC_LOGAPIEXT_CONSULTAR_REQUEST_ID, ref parametrosFunc);
            // Returns the LABODY column of the first row, or an empty string when there are no
            // rows. The response variant below follows the same pattern with its own procedure.
            if (ds.Tables[0].Rows.Count > 0)
            {
                return Convert.ToString(ds.Tables[0].Rows[0]["LABODY"]);
            }

            return string.Empty;
        }

        public string ConsultarLogApiExternaResponse(int pId)
        {
            var parametrosFunc = new object[]
            {
                pId
            };

            var ds = AcessoTabelasJD.ObterRegistros(PROC_LOGAPIEXT_CONSULTAR_RESPONSE_ID, ref parametrosFunc);
            if (ds.Tables[0].Rows.Count > 0)
            {
                return Convert.ToString(ds.Tables[0].Rows[0]["LABODY"]);
            }

            return string.Empty;
        }

        internal IRegraLogApi ConsultarRegra(string nomeRegra)
        {
            var parametrosConsultar = new object[]
            {
                nomeRegra
            };

            // Returns the first matching row mapped to a rule, or null when the DataSet is missing
            // or the first table is empty.
            var dataSet = AcessoTabelasJD.ObterRegistros(PROC_PARAMETROS_LOG_CONSULTAR, ref parametrosConsultar);

            if (dataSet == null || dataSet.Tables == null)
            {
                return null;
            }

            if (dataSet.Tables[0].Rows.Count > 0)
            {
                return PreencherRegraApi(dataSet.Tables[0].Rows[0]);
            }

            return null;
        }

        internal IRegraLogApi PreencherRegraApi(DataRow dr)
        {
            // The API column maps to Endpoint and NIVEL to Nivel. A DBNull API becomes an empty
            // string, while a DBNull NIVEL makes Convert.ToInt32 throw.
            return new RegraLogApi()
            {
                Endpoint = dr["API"].ToString(),
                Nivel = Convert.ToInt32(dr["NIVEL"])
            };
        }
    }
}
