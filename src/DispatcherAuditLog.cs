/*
 * Writes one audit record by packing an AuditLog's fields into an object array and passing it with
 * the procedure name to AcessoTabelasJD.ExecutarRequisicao; the constructor's product type goes to
 * DispatcherBaseJD.
 */
using IXTEREN.Acesso.DAL;
using IXTEREN.Acesso.DML;
using static IXTEREN.Acesso.DML.TiposAcesso;
using IXTEREN.Acesso.Interfaces;
using IXTEREN.Acesso.Modelos;
using IXTEREN.Padrao.Interfaces;

namespace IXTEREN.Acesso
{
    internal class DispatcherAuditLog : DispatcherBaseJD, IAuditLogDispatcher, IAuditLog, ITransient
    {
        private const string PROC_AUDITLOG_INCLUIR = "IXTEREN_SP_AUDITLOG_INCLUIR_V1";

        public DispatcherAuditLog(TipoProduto pTipoAcessoProduto) : base(pTipoAcessoProduto)
        {
        }

        public void RegistrarAuditLog(AuditLog pAuditLog)
        {
            // The values are passed by position, so their order must match what the procedure
            // expects.
            object[] tuplaAuditLog = { pAuditLog.Login, pAuditLog.Sistema, pAuditLog.UrlAcessada, pAuditLog.NRProp, pAuditLog.Ip, pAuditLog.Observacao, pAuditLog.DataHoraLog };
            AcessoTabelasJD.ExecutarRequisicao(PROC_AUDITLOG_INCLUIR, ref tuplaAuditLog);
        }
    }
}
