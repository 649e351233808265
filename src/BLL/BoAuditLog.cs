/*
 * Records audit entries for a product: RegistrarAuditLog hands each non-null AuditLog to one
 * DispatcherAuditLog and quietly does nothing for null.
 */
using IXTEREN.Acesso.DML;
using IXTEREN.Acesso.Interfaces;
using IXTEREN.Acesso.Modelos;
using IXTEREN.Acesso.DAL;
using IXTEREN.Padrao.Interfaces;

namespace IXTEREN.Acesso.BLL
{
    public class BoAuditLog : IAuditLog, ITransient
    {
        private readonly DML.TiposAcesso.TipoProduto _tipoAcessoProduto;
        private readonly NLog.ILogger _logger;
        private readonly DispatcherAuditLog _dispatcherAuditLog;

        public BoAuditLog(DML.TiposAcesso.TipoProduto pTipoAcessoProduto)
        {
            _tipoAcessoProduto = pTipoAcessoProduto;
            // The dispatcher is built once here and reused for every entry this instance records.
            _dispatcherAuditLog = new DispatcherAuditLog(_tipoAcessoProduto);

            _logger = NLog.LogManager.GetCurrentClassLogger();
        }

        public void RegistrarAuditLog(AuditLog AuditLog)
        {
            if (AuditLog != null)
            {
                _dispatcherAuditLog.RegistrarAuditLog(AuditLog);
            }
        }
    }
}
