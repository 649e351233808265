using IXTEREN.Acesso.DAL;
using IXTEREN.Acesso.DML;
using IXTEREN.Acesso.DML.Interfaces;
using IXTEREN.Padrao;
using System;
using System.Collections.Generic;
using System.Data;

namespace IXTEREN.Acesso.DAL.Dispatchers.ParametrosRotina
{
    /// <summary>
    /// Dispatcher para operações com parâmetros de rotina em formato JSON
    /// </summary>
    internal class DispatcherParametrosJson : DispatcherBaseJD
    {
        #region [ Constantes ]

        /// <summary>
        /// Procedure name and version form the database contract; changing the suffix switches to a
        /// different procedure signature.
        /// </summary>
        private const string PROC_PARAMETROS_JSON_CONSULTAR = "IXTEREN_SP_BPOACE_PARAMETROS_ROTINA_JSON_CONSULTAR_V1";
        private const string PROC_PARAMETROS_JSON_ATUALIZAR = "IXTEREN_SP_BPOACE_PARAMETROS_ROTINA_JSON_ATUALIZAR_V1";

        #endregion

        #region [ Construtor ]

        public DispatcherParametrosJson(DML.TiposAcesso.TipoProduto pTipoAcessoProduto) : base(pTipoAcessoProduto)
        {
        }

        #endregion

        #region [ Métodos Auxiliares ]

        /// <summary>
        /// Método auxiliar para listar os parâmetros JSON
        /// </summary>
        /// <param name="pNomeRotina">Nome da rotina</param>
        public List<IParametroJson> ListarParametrosJson(string pNomeRotina)
        {
            // The rotina name is the single positional key sent to the query procedure.
            object[] chv = new object[] { pNomeRotina };
            var dsList = this.AcessoTabelasJD.ObterRegistros(PROC_PARAMETROS_JSON_CONSULTAR, ref chv);

            List<IParametroJson> parametrosList = new List<IParametroJson>();
            // A missing or empty result gives an empty list instead of throwing.
            if (dsList != null && dsList.Tables.Count > 0 && dsList.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow row in dsList.Tables[0].Rows)
                {
                    // A NULL or non-string column becomes an empty string, so each ParametroJson
                    // receives non-null values.
                    parametrosList.Add(new ParametroJson(
                        row["PJNOMEROT"] as string ?? string.Empty,
                        row["PJJSON"] as string ?? string.Empty));
                }
            }

            return parametrosList;
        }

        #endregion

        #region [ Métodos Públicos ]

        /// <summary>
        /// Método para consultar os parâmetros JSON de uma rotina específica
        /// </summary>
        /// <param name="pNomeRotina">Nome da rotina</param>
        public ParametrosJson ConsultarParametrosJson(string pNomeRotina)
        {
            // An unknown rotina yields a ParametrosJson built from an empty list.
            var parametrosList = ListarParametrosJson(pNomeRotina);
            return new ParametrosJson(parametrosList);
        }

        /// <summary>
        /// Método para atualizar o JSON de parâmetros de uma rotina
        /// </summary>
        /// <param name="pNomeRotina">Nome da rotina</param>
        /// <param name="pBase64Json">JSON dos parâmetros em Base64</param>
        public void AtualizarParametroJson(string pNomeRotina, string pBase64Json)
        {
            // The names, values, types and directions arrays line up by index and must stay the
            // same length.
            string[] parametros = new string[]
            {
                "@NOMEROT",
                "@JSON"
            };

            object[] valores = new object[]
            {
                pNomeRotina,
                pBase64Json
            };

            DbType[] tpDados = new DbType[]
            {
                DbType.String,
                DbType.String
            };

            ParameterDirection[] direction = new ParameterDirection[]
            {
                ParameterDirection.Input,
                ParameterDirection.Input
            };

            this.AcessoTabelasJD.ExecutarRequisicao(PROC_PARAMETROS_JSON_ATUALIZAR, parametros, ref valores, tpDados, direction);
        }

        #endregion
    }
}
