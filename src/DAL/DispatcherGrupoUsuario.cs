/*
 * Manages access groups and the system routines linked to them through stored procedures called
 * via AcessoTabelasJD, passing positional object arrays by ref. Read methods map each DataRow into
 * collections through PreencherDataSetGrupoUsuario or PreencherDataSetRotina, and return an empty
 * collection when no rows come back. The paginated list and its count share one procedure; they
 * differ only in a flag and in the slot they read. ConsultarGrupoUsuario calls into
 * ConsultarRotinasGrupoUsuario so that a loaded group carries its routines, and the two update
 * methods stamp DateTime.Now.
 */
using System;
using System.Data;
using IXTEREN.Acesso.DML;
using IXTEREN.Padrao.Interfaces;
using IXTEREN.Util.DAL;

namespace IXTEREN.Acesso.DAL
{
    /// <summary>
    /// Serves group operations through IDispatcherGrupoUsuario and CSV extraction through
    /// GetDataSetToCSV.
    /// </summary>
    internal class DispatcherGrupoUsuario : DispatcherBaseJD, IDispatcherGrupoUsuario, IExtrairDadosCSV
    {
        #region STORED PROCEDURES - CONSTANTES

        /// <summary>
        /// Each parameter array below is positional and must follow the order its procedure
        /// declares. Output values are read back from specific slots after the call.
        /// </summary>
        const string PROC_GRUPO_USUARIO_CONSULTA_PAGINADA = "IXTEREN_SP_BPOACE_GRUPOCONSULTA_PAG_V9";
        const string PROC_GRUPO_USUARIO_CONSULTAR = "IXTEREN_SP_BPOACE_GRUPO_USUARIO_CONSULTAR_V6";
        const string PROC_GRUPO_USUARIO_LISTA = "IXTEREN_SP_BPOACE_GRUPO_USUARIO_LISTA_V8";
        const string PROC_GRUPO_USUARIO_INCLUIR = "IXTEREN_SP_BPOACE_GRUPO_USUARIO_INCLUIR_V9";
        const string PROC_GRUPO_USUARIO_ALTERAR = "IXTEREN_SP_BPOACE_GRUPO_USUARIO_ALTERAR_V7";
        const string PROC_GRUPO_DATASET_CSV = "IXTEREN_SP_BPOACE_GRUPO_DATASET_CSV_V3";
        const string PROC_GRUPO_USUARIO_ALTERARSTATUS = "IXTEREN_SP_BPOACE_GRUPO_USUARIO_ALTERARSTATUS";

        const string PROC_GRUPO_ROTINAS_CONSULTAR = "IXTEREN_SP_BPOACE_GRUPO_ROTINAS_CONSULTAR_V4";
        const string PROC_GRUPO_ROTINAS_INCLUIR = "IXTEREN_SP_BPOACE_GRUPO_ROTINAS_INCLUIR";
        const string PROC_GRUPO_ROTINAS_EXCLUIR = "IXTEREN_SP_BPOACE_GRUPO_ROTINAS_EXCLUIR";

        #endregion 

        #region MÉTODOS
        /// <summary>
        /// The product type is handed to DispatcherBaseJD, which keeps whatever per-product context
        /// the calls rely on.
        /// </summary>
        public DispatcherGrupoUsuario(TiposAcesso.TipoProduto pTipoAcessoProduto) : base(pTipoAcessoProduto)
        {
        }

        /// <summary>
        /// Lista de grupos paginados
        /// </summary>
        public GruposUsuario ConsultarGrupo_ListaPaginada(string pNomeGrupo, TiposAcesso.TipoSituacao pStatus, int pStartRow, int pMaxRows)
        {
            GruposUsuario listGruposUsuario = new GruposUsuario();
            //O 6 ° parametro de saida 
            object[] outputs = new object[] { pNomeGrupo, TiposAcesso.ConverterTipoSituacao(pStatus), "N", pStartRow, pMaxRows, 0 };
            // The third slot "N" asks for rows, and slots four and five page the result inside the
            // procedure. The last slot is an output read only by the count method.
            DataSet ds = AcessoTabelasJD.ObterRegistros(PROC_GRUPO_USUARIO_CONSULTA_PAGINADA, ref outputs);
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    listGruposUsuario.Add(this.PreencherDataSetGrupoUsuario(dr));
                }
            }

            return listGruposUsuario;
        }

        public int ConsultarGrupo_QtdListaPaginada(string pNomeGrupo, TiposAcesso.TipoSituacao pStatus)
        {
            // Uses the same procedure with flag "S" and zeroed paging. The total comes back in the
            // last slot: with six slots, outputs[5].
            object[] outputs = new object[] { pNomeGrupo, TiposAcesso.ConverterTipoSituacao(pStatus), "S", 0, 0, 0 };
            AcessoTabelasJD.ExecutarRequisicao(PROC_GRUPO_USUARIO_CONSULTA_PAGINADA, ref outputs);
            return Convert.ToInt32(outputs[outputs.Length - 1]);
        }

        /// <summary>
        /// Consulta os dados de um grupo através do código informado
        /// Dependendo do tipo retornado na consulta, ele faz uma nova procedure para carregar todos os sistemas disponiveis do grupo selecionado
        /// </summary>
        public GrupoUsuario ConsultarGrupoUsuario(int pCodigoGrupo)
        {
            GrupoUsuario grupoUsuario = null;
            object[] outputs = new object[] { pCodigoGrupo };
            DataSet ds = AcessoTabelasJD.ObterRegistros(PROC_GRUPO_USUARIO_CONSULTAR, ref outputs);
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    // Each row overwrites the previous group, so when several rows come back the
                    // last one wins. Every row also triggers one more procedure call to load
                    // routines, passing an empty system name.
                    grupoUsuario = PreencherDataSetGrupoUsuario(dr);
                    grupoUsuario.DireitosRotina = ConsultarRotinasGrupoUsuario(grupoUsuario.CodigoGrupo, String.Empty);
                }
            }
            // Stays null when the group code is not found.
            return grupoUsuario;
        }

        /// <summary>
        /// Consulta uma lista de grupos de acesso por tipo de acesso e status
        /// </summary>
        /// <param name="pTipoAcesso">Tipo de acesso do grupo</param>
        public GruposUsuario ConsultarListaGrupoUsuario(TiposAcesso.TipoAcessoUsuario pTipoAcesso, TiposAcesso.TipoSituacao pStatus)
        {
            GruposUsuario listGruposUsuario = new GruposUsuario();
            // Both filters are converted to their stored codes before the call.
            object[] outputs = new object[] { TiposAcesso.ConverterTipoAcessoUsuario(pTipoAcesso), TiposAcesso.ConverterTipoSituacao(pStatus) };
            DataSet ds = AcessoTabelasJD.ObterRegistros(PROC_GRUPO_USUARIO_LISTA, ref outputs);
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    listGruposUsuario.Add(this.PreencherDataSetGrupoUsuario(dr));
                }
            }

            return listGruposUsuario;
        }

        /// <summary>
        /// Inclui um grupo de acesso
        /// </summary>
        public int IncluirGrupoUsuario(string pNomeGrupo, TiposAcesso.TipoAcessoUsuario pTipoAcesso, bool pAuditoria, TiposAcesso.TipoUsuario pTipoUsuario, string pHoraInicial, string pHoraFinal, int pCodMat)
        {
            // The new group code is read from the slot before the last, the 0 that the procedure
            // fills; the last slot holds pCodMat.
            object[] outputs = new object[] { pNomeGrupo, TiposAcesso.ConverterTipoAcessoUsuario(pTipoAcesso), pAuditoria, pTipoUsuario, pHoraInicial, pHoraFinal, 0, pCodMat };
            AcessoTabelasJD.ExecutarRequisicao(PROC_GRUPO_USUARIO_INCLUIR, ref outputs);
            return Convert.ToInt32(outputs[outputs.Length - 2]);
        }

        public void AlterarGrupoUsuario(int pCodigoGrupo, string pNomeGrupo, TiposAcesso.TipoAcessoUsuario pTipoAcesso, bool pAuditoria, TiposAcesso.TipoUsuario pTipoUsuario, string pUsuCad, string pIPlogado, string pHoraInicial, string pHoraFinal, int pCodMat, string pStatus)
        {
            // The update carries the login, DateTime.Now and the IP after the group fields.
            // pTipoUsuario is sent as the enum value itself rather than through a TiposAcesso
            // converter, and pStatus is sent as given.
            object[] outputs = new object[] { pCodigoGrupo, pNomeGrupo, TiposAcesso.ConverterTipoAcessoUsuario(pTipoAcesso), pAuditoria, pTipoUsuario, pUsuCad, DateTime.Now, pIPlogado, pHoraInicial, pHoraFinal, pCodMat, pStatus};
            AcessoTabelasJD.ExecutarRequisicao(PROC_GRUPO_USUARIO_ALTERAR, ref outputs);
        }

        public void AlterarStatusGrupoUsuario(int pCodigoGrupo, string pUsuCad, string pIPlogado, string pStatus)
        {
            // Changes only the status, using the same login, DateTime.Now and IP values as the
            // full update.
            object[] outputs = new object[] { pCodigoGrupo, pUsuCad, DateTime.Now, pIPlogado, pStatus };
            AcessoTabelasJD.ExecutarRequisicao(PROC_GRUPO_USUARIO_ALTERARSTATUS, ref outputs);
        }

        /// <summary>
        /// Inclui um sistema e uma rotina vinculado a um grupo de acesso do usuário
        /// </summary>
        public void IncluirRotinaGrupoUsuario(int pCodigoGrupo, string pNomeSistema, string pNomeRotina)
        {
            object[] outputs = new object[] { pCodigoGrupo, pNomeSistema, pNomeRotina };
            // Adds one routine per call, so a system with several routines needs one call for
            // each.
            AcessoTabelasJD.ExecutarRequisicao(PROC_GRUPO_ROTINAS_INCLUIR, ref outputs);
        }

        /// <summary>
        /// Exclui todas as rotinas associadas com um sistema e um grupo de acesso do usuário
        /// </summary>
        public void ExcluirRotinaGrupoUsuario(int pCodigoGrupo, string pNomeSistema)
        {
            object[] outputs = new object[] { pCodigoGrupo, pNomeSistema };
            AcessoTabelasJD.ExecutarRequisicao(PROC_GRUPO_ROTINAS_EXCLUIR, ref outputs);
        }

        /// <summary>
        /// Consulta as rotinas do usuário em todos os sistemas baseado no código do grupo
        /// </summary>
        public Rotinas ConsultarRotinasGrupoUsuario(int pCodigoGrupo, string pNomeSistema)
        {
            Rotinas listRotinas = new Rotinas();
            object[] outputs = new object[] { pCodigoGrupo, pNomeSistema };
            // ConsultarGrupoUsuario passes an empty system name here.
            DataSet ds = AcessoTabelasJD.ObterRegistros(PROC_GRUPO_ROTINAS_CONSULTAR, ref outputs);
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    listRotinas.Add(this.PreencherDataSetRotina(dr));
                }
            }

            return listRotinas;
        }

        /// <summary>
        /// Preenche um grupo de acesso com as informações do registro
        /// </summary>
        private GrupoUsuario PreencherDataSetGrupoUsuario(DataRow dr)
        {
            GrupoUsuario grupoUsuario = new GrupoUsuario();
            // Code, matrix code and hour columns are read without null checks. Only audit, access
            // level and status have fallbacks.
            grupoUsuario.CodigoGrupo = Convert.ToInt32(dr["GUCODGRP"]);
            grupoUsuario.NomeGrupo = Convert.ToString(dr["GUNOMEGRP"]);
            grupoUsuario.TipoAcesso = TiposAcesso.ConverterTipoAcessoUsuario(Convert.ToString(dr["GUTPACESSO"]));
            // A null audit value becomes false, and a null access level falls back to
            // TipoUsuario.Consulta; other levels are cast straight from the stored integer.
            grupoUsuario.Auditoria = ((dr["GUAUDITORIA"] == DBNull.Value) ? false : Convert.ToBoolean(dr["GUAUDITORIA"]));
            grupoUsuario.NivelAcessoUsuario = ((dr["GUNIVELACESSO"] == DBNull.Value) ? TiposAcesso.TipoUsuario.Consulta : (TiposAcesso.TipoUsuario)Convert.ToInt32(dr["GUNIVELACESSO"]));
            grupoUsuario.HoraInicio = Convert.ToString(dr["GUHORAACESSOINI"]);
            grupoUsuario.HoraFim = Convert.ToString(dr["GUHORAACESSOFIM"]);
            grupoUsuario.CodMatriz = Convert.ToInt32(dr["GUCODMAT"]);

            // GUATIVO is optional here. When the column is missing from the row's table, or is
            // null, the status is taken from the code "S".
            if (dr.ExisteCampo("GUATIVO") && dr["GUATIVO"] != DBNull.Value)
            {
                grupoUsuario.Status = TiposAcesso.ConverterTipoSituacao(Convert.ToString(dr["GUATIVO"]));
            }
            else
            {
                grupoUsuario.Status = TiposAcesso.ConverterTipoSituacao("S");
            }

            return grupoUsuario;
        }

        /// <summary>
        /// Preenche uma rotina do grupo de acesso com as informações do registro
        /// </summary>
        private Rotina PreencherDataSetRotina(DataRow dr)
        {
            Rotina rotina = new Rotina();

            rotina.NomeSistema = Convert.ToString(dr["GRNOMESIS"]);
            rotina.NomeRotina = Convert.ToString(dr["GRNOMEROT"]);

            return rotina;
        }

        #endregion

        #region Extrair grupos de usuários pelo CSV
        public DataSet GetDataSetToCSV(string pLoginUsuario)
        {
            object[] outputs = new object[] { pLoginUsuario };
            // Returns the procedure's DataSet unchanged, filtered by the given login, with no row
            // mapping.
            return AcessoTabelasJD.ObterRegistros(PROC_GRUPO_DATASET_CSV, ref outputs);
        }
        #endregion
    }
}
