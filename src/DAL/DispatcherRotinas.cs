/*
 * Inserts, deletes and lists the routines registered for a system name through stored procedures
 * on the DispatcherBaseJD connection. Query rows are mapped field by field into Rotina objects
 * collected in Rotinas.
 */
using System.Data;
using IXTEREN.Acesso.DML;
using IXTEREN.Util;
using IXTEREN.Util.DAL;
using System;

namespace IXTEREN.Acesso.DAL
{
    internal class DispatcherRotinas : DispatcherBaseJD
    {
        private const string PROC_ROTINAS_INCLUIR = "IXTEREN_SP_BPOACE_ROTINAS_INCLUIR";

        private const string PROC_ROTINAS_EXCLUIR = "IXTEREN_SP_BPOACE_ROTINAS_EXCLUIR";

        private const string PROC_ROTINAS_FUNCIONALIDADES_EXCLUIR = "IXTEREN_SP_BPOACE_ROTINAS_FUNCIONALIDADES_EXCLUIR_V1";

        private const string PROC_ROTINAS_CONSULTAR = "IXTEREN_SP_BPOACE_ROTINAS_CONSULTAR";

        public DispatcherRotinas(TiposAcesso.TipoProduto pTipoAcessoProduto)
            : base(pTipoAcessoProduto)
        {
        }

        public void IncluirRotina(string pNomeSistema, string pNomeRotina, string pDescricao, string pDescricaoMenu, string pNivel)
        {
            // Positional order: system, routine, description, menu description, level.
            object[] objParametrosFunc = { pNomeSistema, pNomeRotina, pDescricao, pDescricaoMenu, pNivel };
            AcessoTabelasJD.ExecutarRequisicao(PROC_ROTINAS_INCLUIR, ref objParametrosFunc);
        }

        public void ExcluirRotinas(string pNomeSistema)
        {
            object[] objParametrosFunc = { pNomeSistema };
            AcessoTabelasJD.ExecutarRequisicao(PROC_ROTINAS_EXCLUIR, ref objParametrosFunc);
        }

        public void ExcluirRotinasFuncionalidades(string pNomeSistema, string pNomeGrupo)
        {
            object[] objParametrosFunc = { pNomeSistema, pNomeGrupo };
            // Deletes by system name and group name together, unlike ExcluirRotinas, which takes
            // only the system name.
            AcessoTabelasJD.ExecutarRequisicao(PROC_ROTINAS_FUNCIONALIDADES_EXCLUIR, ref objParametrosFunc);
        }

        public Rotinas ConsultarRotinasSistema(string pNomeSistema)
        {
            object[] parametrosFunc = { pNomeSistema };
            DataSet ds = AcessoTabelasJD.ObterRegistros(PROC_ROTINAS_CONSULTAR, ref parametrosFunc);

            var resultado = new Rotinas();
            // Reads Tables[0] without checking the table count. No rows gives an empty Rotinas.
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                resultado.Add(PreencherDataSetRotina(dr));
            }

            return resultado;
        }

        private Rotina PreencherDataSetRotina(DataRow dr)
        {
            // Every field, Nivel included, is kept as a string, and Convert.ToString turns DBNull
            // into an empty string.
            return new Rotina
                       {
                           NomeSistema = Convert.ToString(dr["RONOMESIS"]),
                           NomeRotina = Convert.ToString(dr["RONOMEROT"]),
                           DescricaoRotina = Convert.ToString(dr["RODESCRICAO"]),
                           DescricaoMenu = Convert.ToString(dr["RODESCRMENU"]),
                           Nivel = Convert.ToString(dr["RONIVEL"])
                       };
        }

    }
}
