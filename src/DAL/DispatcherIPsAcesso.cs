/*
 * Manages the list of access IPs through six stored procedures: insert, update, delete, lookup by
 * IP, lookup by id and a paginated listing. Each method builds a positional parameter array and
 * makes one AcessoTabelasJD call. Two methods share the paginated procedure. With flag "N" it
 * returns a page of rows, and with flag "S" it returns the total count through its last parameter.
 */
using System;
using System.Data;
using IXTEREN.Acesso.DML;

namespace IXTEREN.Acesso.DAL
{
    internal class DispatcherIPsAcesso : DispatcherBaseJD
    {
        #region PROCEDURES

        private const string PROC_IPS_ACESSO_INCLUIR = "IXTEREN_SP_IPS_ACESSO_INCLUIR_V1";
        private const string PROC_IPS_ACESSO_ALTERAR = "IXTEREN_SP_IPS_ACESSO_ALTERAR_V1";
        private const string PROC_IPS_ACESSO_EXCLUIR = "IXTEREN_SP_IPS_ACESSO_EXCLUIR_V1";
        private const string PROC_IPS_ACESSO_CONSULTAR = "IXTEREN_SP_IPS_ACESSO_CONSULTAR_V1";
        private const string PROC_IPS_ACESSO_CONSULTAR_POR_ID = "IXTEREN_SP_IPS_ACESSO_CONSULTAR_POR_ID_V1";
        private const string PROC_IPS_ACESSO_LISTA_PAG = "IXTEREN_SP_IPS_ACESSO_LISTA_PAG_V1";

        #endregion

        public DispatcherIPsAcesso(TiposAcesso.TipoProduto pTipoAcessoProduto) : base(pTipoAcessoProduto)
        {
        }

        public void IncluirIPAcesso(string pIP, string descricao)
        {
            int id = 0;
            // The id of 0 fills the procedure's third parameter. The array is not read back
            // afterwards, so the new id is not returned to the caller.
            object[] parans = new object[] { pIP, descricao, id };
            AcessoTabelasJD.ExecutarRequisicao(PROC_IPS_ACESSO_INCLUIR, ref parans);
        }

        public void AlterarIPAcesso(int pID, string pIP, string descricao)
        {
            object[] parans = new object[] { pID, pIP, descricao };
            AcessoTabelasJD.ExecutarRequisicao(PROC_IPS_ACESSO_ALTERAR, ref parans);
        }

        public void ExcluirIPAcesso(int pID)
        {
            object[] parans = new object[] { pID };
            AcessoTabelasJD.ExecutarRequisicao(PROC_IPS_ACESSO_EXCLUIR, ref parans);
        }

        public IPsAcesso ObterIPsAcesso(string pIP)
        {
            object[] parans = new object[] { pIP };
            DataSet ds = AcessoTabelasJD.ObterRegistros(PROC_IPS_ACESSO_CONSULTAR, ref parans);

            // The collection is created up front, so a missing result set or no matching rows give
            // an empty IPsAcesso rather than null.
            IPsAcesso ipsAcesso = new IPsAcesso();
            if (ds != null && ds.Tables.Count > 0)
            {
                foreach (DataRow iAcesso in ds.Tables[0].Rows)
                {
                    ipsAcesso.Add(new IPAcesso
                    {
                        ID = Convert.ToInt32(iAcesso["IAID"]),
                        IP = Convert.ToString(iAcesso["IAIP"]),
                        Descricao = Convert.ToString(iAcesso["IADESCRICAO"])
                    });
                }
            }
            return ipsAcesso;
        }

        public IPAcesso ObterIPPorID(int id)
        {
            object[] parans = new object[] { id };
            DataSet ds = AcessoTabelasJD.ObterRegistros(PROC_IPS_ACESSO_CONSULTAR_POR_ID, ref parans);

            // Returns null when no row matches the id. When rows exist, only the first one is
            // used.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                DataRow iAcesso = ds.Tables[0].Rows[0];
                return new IPAcesso
                {
                    ID = Convert.ToInt32(iAcesso["IAID"]),
                    IP = Convert.ToString(iAcesso["IAIP"]),
                    Descricao = Convert.ToString(iAcesso["IADESCRICAO"])
                };
            }
            return null;
        }

        public IPsAcesso ConsultarIPsAcesso_ListaPaginada(string pIP, int pStartRow, int pMaxRows)
        {
            // Unlike ObterIPsAcesso, this returns null when the page has no rows, and it fills
            // only ID and IP, leaving Descricao unset. Flag "N" asks for rows, and the trailing 0
            // fills the slot that the count variant reads.
            IPsAcesso ipsAcesso = null;
            object[] parans = new object[] { pIP, "N", pStartRow, pMaxRows, 0 };

            DataSet ds = AcessoTabelasJD.ObterRegistros(PROC_IPS_ACESSO_LISTA_PAG, ref parans);
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                ipsAcesso = new IPsAcesso();
                foreach (DataRow iAcesso in ds.Tables[0].Rows)
                {
                    ipsAcesso.Add(new IPAcesso
                    {
                        ID = Convert.ToInt32(iAcesso["IAID"]),
                        IP = Convert.ToString(iAcesso["IAIP"])
                    });
                }
            }
            return ipsAcesso;
        }

        public int ConsultarIPsAcesso_QtdListaPaginada(string pIP)
        {
            // Calls the same procedure with flag "S" and a start and size of 0. The count is read
            // from the last array slot, which ExecutarRequisicao fills through the ref parameter.
            object[] parans = new object[] { pIP, "S", 0, 0, 0 };
            AcessoTabelasJD.ExecutarRequisicao(PROC_IPS_ACESSO_LISTA_PAG, ref parans);
            return Convert.ToInt32(parans[parans.Length - 1]);
        }
    }
}
