/*
 * Logs API calls, request/response pairs and webhooks, and maintains log rules, by forwarding each
 * call to one DispatcherLogAPI built in the constructor for the given product type. Most methods
 * pass their arguments straight through, and the shorter overloads fill the omitted webhook type
 * and key with empty strings. Two methods add logic of their own. RetornaConfiguracoesDatabase
 * builds an NLog database target from a connection string and a stored procedure name.
 * AlterarNivelRegra checks the rule name and the level before any update reaches the dispatcher.
 */
using IXTEREN.Acesso.DAL;
using IXTEREN.Acesso.DML;
using IXTEREN.Padrao.Exceptions;
using IXTEREN.Padrao.Interfaces;
using IXTEREN.Dados;
using NLog.Targets;
using System;
using System.Collections.Generic;
using System.Data;

namespace IXTEREN.Acesso.BLL
{
    public class BoLogAPI
    {
        private TiposAcesso.TipoProduto _tipoAcessoProduto;
        /// <summary>
        /// Created once in the constructor and shared by every call, so a BoLogAPI instance always
        /// works with the same product's dispatcher.
        /// </summary>
        private readonly DispatcherLogAPI _dispatcherLogAPI;

        public BoLogAPI(TiposAcesso.TipoProduto pTipoAcessoProduto)
        {
            _tipoAcessoProduto = pTipoAcessoProduto;
            _dispatcherLogAPI = new DispatcherLogAPI(pTipoAcessoProduto);
        }
        public void IncluirLogAPI(int pNumeroProposta, string pLoginUsuario, string pXML)
        {
           _dispatcherLogAPI.IncluirLogAPI(pNumeroProposta, pLoginUsuario, pXML);
        }
        public int IncluirLogRequest(int pNumeroProposta, string pEndPoint, string pMethod, string pLoginUsuario, string pBody)
        {
            return _dispatcherLogAPI.IncluirLogRequest(pNumeroProposta, pEndPoint, pMethod, pLoginUsuario, pBody); 
        }
        public void IncluirLogResponse(int pIdRequisicao, int pStatusCode, string pBody)
        {
            _dispatcherLogAPI.IncluirLogResponse(pIdRequisicao, pStatusCode, pBody);
        }
        public DataSet ConsultarLogApiExterna(DateTime pDataInicio, DateTime pDataFinal, string pEndPoint, int pNumeroProposta)
        {
            return _dispatcherLogAPI.ConsultarLogApiExterna(pDataInicio, pDataFinal, pEndPoint, pNumeroProposta);
        }
      
        /// <summary>
        /// <para>DOCUMENTAÇÂO</para>
        /// <para>Automação de Negócios -> Gerenciador de DFEs -> Documentação Técnica -> Desenvolvimento de Log WebHook</para>
        /// </summary>
        /// <param name="pNumeroProposta">Numero da Proposta</param>
        /// <param name="pEndPoint">End Point da Rota</param>
        /// <param name="pBody">Body da Rota</param>
        public int IncluirLogWebHook(int pNumeroProposta, string pEndPoint, string pBody)
        {
            // Passes empty strings rather than null for the webhook type and key, so the
            // dispatcher gets the same values as an explicit call with string.Empty.
            return IncluirLogWebHook(pNumeroProposta, pEndPoint, pBody, string.Empty, string.Empty);
        }
        /// <summary>
        /// Post de Dados do WebHook
        /// </summary>
        /// <param name="pNumeroProposta">Numero do Propada</param>
        /// <param name="pEndPoint">End Point da Rota</param>
        /// <param name="pBody">Body da Rota</param>
        /// <param name="pWebHookType">Tipo do Log de WebHook</param>
        /// <param name="pKey">Chave para agrupar o processo do WebHook</param>
        public int IncluirLogWebHook(int pNumeroProposta, string pEndPoint, string pBody, string pWebHookType, string pKey)
        {
            return _dispatcherLogAPI.IncluirLogWebHook(pNumeroProposta, pEndPoint, pBody, pWebHookType, pKey);
        }
        public void LogWebHookAlterarNroProposta(int pIDRequisicao, int pNumeroProposta)
        {
            _dispatcherLogAPI.LogWebHookAlterarNroProposta(pIDRequisicao, pNumeroProposta);
        }
        public DataSet ConsultarLogWebHookProposta(int pNumeroProposta)
        {
            // Delegates to the three-argument overload with empty type and key, the same values
            // IncluirLogWebHook uses when those are omitted.
            return ConsultarLogWebHookProposta(pNumeroProposta, string.Empty, string.Empty);
        }
        public DataSet ConsultarLogWebHookProposta(int pNumeroProposta, string pTipoWebHook, string pKey)
        {
            return _dispatcherLogAPI.ConsultarLogWebHookProposta(pNumeroProposta, pTipoWebHook, pKey);
        }
        public ILogWebHookModel ConsultarLogWebHookIDRequisicao(int pIDRequisicao)
        {
            return _dispatcherLogAPI.ConsultarLogWebHookIDRequisicao(pIDRequisicao);
        }
        public int GerarIDRequest()
        {
            return _dispatcherLogAPI.GerarIDRequest();
        }
        public DatabaseTarget RetornaConfiguracoesDatabase(string pNomeTarget)
        {
            // The target is only built here, not registered, so it writes nothing until the caller
            // adds it to an NLog configuration. The cast throws InvalidCastException if the object
            // FactoryDados returns for BPOACESSO does not implement IDadosParaLogin. CommandText
            // holds the procedure name the dispatcher supplies.
            return new DatabaseTarget(pNomeTarget)
            {
                ConnectionString = ((IDadosParaLogin)FactoryDados.CreateDALDados("BPOACESSO")).StringConexao(),
                CommandType = CommandType.StoredProcedure,
                CommandText = _dispatcherLogAPI.RetornaConfiguracoesDatabase() //stored
            };
        }
        public void AtualizarRegras(IEnumerable<IRegraLogApi> pRegrasLogApi)
        {
            _dispatcherLogAPI.AtualizarRegras(pRegrasLogApi);
        }
        public void AtualizarRegrasPorAPIGroup(IEnumerable<IRegraLogApi> pRegrasLogApi)
        {
            _dispatcherLogAPI.AtualizarRegrasPorAPIGroup(pRegrasLogApi);
        }
        public IEnumerable<IRegraLogApi> ConsultarRegras()
        {
            return _dispatcherLogAPI.ConsultarRegras();
        }

        public IRegraLogApi ConsultarRegra(string nomeRegra)
        {
            return _dispatcherLogAPI.ConsultarRegra(nomeRegra);
        }

        public void AlterarNivelRegra(string nomeRegra, int nivel)
        {
            // Trimming first makes both a null name and one of only spaces fail the next check,
            // and a name like " Erro " is looked up and updated as "Erro".
            var regra = nomeRegra?.Trim();
            if (string.IsNullOrWhiteSpace(regra))
            {
                throw new MsgWarningException("Informe a regra legada de Log API.");
            }

            // Bounds are inclusive: 0 and 6 pass, while -1 or 7 raise the warning before the
            // dispatcher is called.
            if (nivel < 0 || nivel > 6)
            {
                throw new MsgWarningException("O nível de Log API deve estar entre 0 e 6.");
            }

            // The lookup uses the same trimmed name as the update below, so an unknown rule stops
            // here with a warning.
            if (_dispatcherLogAPI.ConsultarRegra(regra) == null)
            {
                throw new MsgWarningException("A regra legada de Log API informada não existe.");
            }

            _dispatcherLogAPI.AlterarNivelRegra(regra, nivel);
        }
        public string ConsultarLogApiExternaRequest(int pId)
        {
            return _dispatcherLogAPI.ConsultarLogApiExternaRequest(pId);
        }

        public string ConsultarLogApiExternaResponse(int pId)
        {
            return _dispatcherLogAPI.ConsultarLogApiExternaResponse(pId);
        }
    }
}
