/*
 * Wraps the stored procedures that create, change, fetch and page through approval limits
 * ("alçadas") of the workflow, so callers work with AlcadaEsteira objects instead of DataSets.
 * Each public method packs its arguments into an object array, hands it to AcessoTabelasJD with
 * one of the procedure names below, and then reads either the rows returned or a value written
 * back into the array. Every row, whatever the query, is turned into an object by
 * PreencherDataSetAlcadaEsteira, so all the queries must return the same column names.
 */
using System;
using System.Data;

namespace IXTEREN.Acesso.DAL
{
    internal class DispatcherAlcadaEsteira : DispatcherBaseJD
    {
        private static String PROC_ALCADAESTEIRA_INCLUIR = "IXTEREN_SP_BPOACE_ALCADASESTEIRA_INCLUIR";
        private static String PROC_ALCADAESTEIRA_ALTERAR = "IXTEREN_SP_BPOACE_ALCADASESTEIRA_ALTERAR";
        /// <summary>
        /// Shared by the paged list and the paged count; the second value in the argument array
        /// ("N" or "S") selects which of the two the procedure answers.
        /// </summary>
        private static String PROC_ALCADAESTEIRA_LISTA_PAG = "IXTEREN_SP_BPOACE_ALCADASESTEIRA_LISTA_PAG";
        private static String PROC_ALCADAESTEIRA_LISTA = "IXTEREN_SP_BPOACE_ALCADASESTEIRA_LISTA";
        private static String PROC_ALCADAESTEIRA_CONSULTAR = "IXTEREN_SP_BPOACE_ALCADASESTEIRA_CONSULTAR";

        public DispatcherAlcadaEsteira(IXTEREN.Acesso.DML.TiposAcesso.TipoProduto pTipoAcessoProduto)
            : base(pTipoAcessoProduto)
        { }

        /// <summary>
        /// Stamps the record with DateTime.Now and converts both enums before the call. The
        /// trailing 0 is a placeholder whose content after ExecutarRequisicao becomes the return
        /// value. The array carries no names, so its order is what pairs each value with a
        /// procedure parameter.
        /// </summary>
        public Int32 IncluirAlcadaEsteira(string pNomeAlcada, IXTEREN.Acesso.DML.TiposAcesso.TipoCalculoAlcada pTipoCalculoAlcada, Double pValorAlcada, string pFases, IXTEREN.Acesso.DML.TiposAcesso.TipoAcessoUsuario pTipoAcessoAlcada, Int32 pCodigoUsuario)
        {
            object[] lstDados = { pNomeAlcada, IXTEREN.Acesso.DML.TiposAcesso.ConverterTipoCalculoAlcada(pTipoCalculoAlcada), pValorAlcada,
                                    pFases, IXTEREN.Acesso.DML.TiposAcesso.ConverterTipoAcessoUsuario(pTipoAcessoAlcada), pCodigoUsuario, DateTime.Now, 0 };

            AcessoTabelasJD.ExecutarRequisicao(PROC_ALCADAESTEIRA_INCLUIR, ref lstDados);

            return (Convert.ToInt32(lstDados[lstDados.Length - 1]));
        }

        /// <summary>
        /// Same layout as the insert but led by the code of the record to change and with no
        /// trailing slot, since nothing is read back.
        /// </summary>
        public void AlterarAlcadaEsteira(Int32 pCodigoAlcada, string pNomeAlcada, IXTEREN.Acesso.DML.TiposAcesso.TipoCalculoAlcada pTipoCalculoAlcada, Double pValorAlcada, string pFases, IXTEREN.Acesso.DML.TiposAcesso.TipoAcessoUsuario pTipoAcessoAlcada, Int32 pCodigoUsuario)
        {
            object[] lstDados = { pCodigoAlcada, pNomeAlcada, IXTEREN.Acesso.DML.TiposAcesso.ConverterTipoCalculoAlcada(pTipoCalculoAlcada), pValorAlcada,
                                    pFases, IXTEREN.Acesso.DML.TiposAcesso.ConverterTipoAcessoUsuario(pTipoAcessoAlcada), pCodigoUsuario, DateTime.Now };

            AcessoTabelasJD.ExecutarRequisicao(PROC_ALCADAESTEIRA_ALTERAR, ref lstDados);
        }

        public IXTEREN.Acesso.DML.AlcadaEsteira ConsultarAlcada(Int32 pCodigoAlcada)
        {
            IXTEREN.Acesso.DML.AlcadaEsteira objRetorno = null;

            object[] lstDados = { pCodigoAlcada };

            DataSet dsAlcada = AcessoTabelasJD.ObterRegistros(PROC_ALCADAESTEIRA_CONSULTAR, ref lstDados);

            // An empty result gives null, not an empty object, so callers must check for null
            // before use.
            if (dsAlcada.Tables.Count > 0 && dsAlcada.Tables[0].Rows.Count > 0)
            {
                objRetorno = PreencherDataSetAlcadaEsteira(dsAlcada.Tables[0].Rows[0]);
            }

            return objRetorno;
        }

        /// <summary>
        /// Returns null rather than an empty collection when the procedure yields no table or no
        /// rows; otherwise every row is mapped in the order received.
        /// </summary>
        public IXTEREN.Acesso.DML.AlcadasEsteira ConsultarListaAlcadas(IXTEREN.Acesso.DML.TiposAcesso.TipoAcessoUsuario pTipoAcessoUsuario)
        {
            IXTEREN.Acesso.DML.AlcadasEsteira objRetorno = null;

            object[] lstDados = { IXTEREN.Acesso.DML.TiposAcesso.ConverterTipoAcessoUsuario(pTipoAcessoUsuario) };

            DataSet dsListaAlcada = AcessoTabelasJD.ObterRegistros(PROC_ALCADAESTEIRA_LISTA, ref lstDados);

            if (dsListaAlcada.Tables.Count > 0 && dsListaAlcada.Tables[0].Rows.Count > 0)
            {
                objRetorno = new IXTEREN.Acesso.DML.AlcadasEsteira();

                foreach (DataRow dr in dsListaAlcada.Tables[0].Rows)
                {
                    objRetorno.Add(PreencherDataSetAlcadaEsteira(dr));
                }
            }

            return objRetorno;
        }

        public IXTEREN.Acesso.DML.AlcadasEsteira ConsultarAlcadas_ListaPaginada(string pNomeAlcada, Int32 pStartRow, Int32 pMaxRows)
        {
            IXTEREN.Acesso.DML.AlcadasEsteira objRetorno = null;

            // Flag "N" with the start row and page size asks for the rows themselves; the trailing
            // 0 fills the slot the count call reads, so both calls send arrays of the same shape.
            object[] lstDados = { pNomeAlcada, "N", pStartRow, pMaxRows, 0 };

            DataSet dsListaAlcada = AcessoTabelasJD.ObterRegistros(PROC_ALCADAESTEIRA_LISTA_PAG, ref lstDados);

            if (dsListaAlcada.Tables.Count > 0 && dsListaAlcada.Tables[0].Rows.Count > 0)
            {
                objRetorno = new IXTEREN.Acesso.DML.AlcadasEsteira();

                foreach (DataRow dr in dsListaAlcada.Tables[0].Rows)
                {
                    objRetorno.Add(PreencherDataSetAlcadaEsteira(dr));
                }
            }

            return objRetorno;
        }

        public Int32 ConsultarAlcadas_QtdListaPaginada(string pNomeAlcada)
        {
            // Flag "S" with zero paging values asks only for the total, which is read from the
            // last slot after the call; for example, 37 matches lets a caller with a page size of
            // 10 show four pages.
            object[] lstDados = { pNomeAlcada, "S", 0, 0, 0 };

            AcessoTabelasJD.ExecutarRequisicao(PROC_ALCADAESTEIRA_LISTA_PAG, ref lstDados);

            return (Convert.ToInt32(lstDados[lstDados.Length - 1]));
        }

        /// <summary>
        /// Conversions throw if a column is missing or holds a value of the wrong type. Fases is
        /// stored as one delimited string, so "1;3;5" becomes three elements "1", "3" and "5".
        /// </summary>
        private IXTEREN.Acesso.DML.AlcadaEsteira PreencherDataSetAlcadaEsteira(System.Data.DataRow dr)
        {
            return new IXTEREN.Acesso.DML.AlcadaEsteira()
            {
                CodigoAlcada = Convert.ToInt32(dr["AECODALC"]),
                Sequencial = Convert.ToInt32(dr["AENRSEQ"]),
                NomeAlcada = Convert.ToString(dr["AENOMEALC"]),
                TipoDeCalculo = IXTEREN.Acesso.DML.TiposAcesso.ConverterTipoCalculoAlcada(Convert.ToString(dr["AETPVLRALC"])),
                ValorAlcada = Convert.ToDouble(dr["AEVLRALC"]),
                Fases = Convert.ToString(dr["AEFASES"]).Split(';'),
                TipoAcessoAlcada = IXTEREN.Acesso.DML.TiposAcesso.ConverterTipoAcessoUsuario(Convert.ToString(dr["AETPACESSO"])),
                DataDeCadastro = Convert.ToDateTime(dr["AEDTCAD"]),
                CodigoUsuarioInclusao = Convert.ToInt32(dr["AEUSUCAD"])
            };
        }
    }
}
