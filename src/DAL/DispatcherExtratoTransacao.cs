/*
 * Records and reads back transaction log entries (IP, user, time and routine) through two stored
 * procedures. The insert builds an object array, lets AcessoTabelasJD execute it, and returns
 * whatever value the call leaves in the array's last slot. The query maps the first row returned
 * into an ExtratoTransacao through PreencherDataSetETrans.
 */
using System;
using System.Data;
using IXTEREN.Util.Tipos;

namespace IXTEREN.Acesso.DAL
{
    internal class DispatcherExtratoTransacao : DispatcherBaseJD
    {
        private static String PROC_EXTRATO_TRANSACAO_INCLUIR = "IXTEREN_SP_EXTRATO_TRANSACAO_INCLUIR_V1";
        private static String PROC_EXTRATO_TRANSACAO_CONSULTAR = "IXTEREN_SP_EXTRATO_TRANSACAO_CONSULTAR_V1";

        public DispatcherExtratoTransacao(IXTEREN.Acesso.DML.TiposAcesso.TipoProduto pTipoAcessoProduto)
            : base(pTipoAcessoProduto)
        { }

        public Int32 IncluirExtratoTransacao(IXTEREN.Acesso.DML.ExtratoTransacao pETrans)
        {
            // The time comes from DateTime.Now on this machine, not from the caller's object; the
            // trailing 0 is the slot read back as the result.
            object[] lstDados =
                { pETrans.IP,
                  pETrans.CodigoUsuario,
                  DateTime.Now,
                  pETrans.Rotina.ToDefaultValue(),
                  0
                };

            AcessoTabelasJD.ExecutarRequisicao(PROC_EXTRATO_TRANSACAO_INCLUIR, ref lstDados);
            return (Convert.ToInt32(lstDados[lstDados.Length - 1]));
        }

        public IXTEREN.Acesso.DML.ExtratoTransacao ConsultarExtratoTransacao(Int32 pID)
        {
            object[] lstDados = { pID };

            DataSet ds = AcessoTabelasJD.ObterRegistros(PROC_EXTRATO_TRANSACAO_CONSULTAR, ref lstDados);

            // Starts with an empty object, so a missing record returns a default ExtratoTransacao
            // rather than null.
            IXTEREN.Acesso.DML.ExtratoTransacao objRetorno = new IXTEREN.Acesso.DML.ExtratoTransacao();

            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                objRetorno = PreencherDataSetETrans(ds.Tables[0].Rows[0]);
            }

            return objRetorno;
        }

        private IXTEREN.Acesso.DML.ExtratoTransacao PreencherDataSetETrans(System.Data.DataRow dr)
        {
            // The routine is a plain integer cast to RotinaTransacao, so a stored number with no
            // matching member still yields an enum value, not an error.
            return new IXTEREN.Acesso.DML.ExtratoTransacao
            {
                ID = Convert.ToInt32(dr["ETID"]),
                IP = Convert.ToString(dr["ETIP"]),
                CodigoUsuario = Convert.ToInt32(dr["ETCODUSU"]),
                DataEHora = Convert.ToDateTime(dr["ETDATAHORA"]),
                Rotina = ((IXTEREN.Acesso.DML.TiposAcesso.RotinaTransacao)Convert.ToInt32(dr["ETROTINA"]))
            };
        }
    }
}
