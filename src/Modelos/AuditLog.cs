/*
 * AuditLog carries the details of one user access, and IAuditLogDispatcher is the contract that
 * takes one such record to register it.
 */
using System;
using IXTEREN.Acesso.Modelos;

namespace IXTEREN.Acesso.Modelos
{
    /// <summary>
    /// Registro de auditoria de um acesso do usuário.
    /// </summary>
    public class AuditLog
    {
        public string Login { get; set; }
        public string Sistema { get; set; }
        public string UrlAcessada { get; set; }
        public int NRProp { get; set; }
        public string Ip { get; set; }
        public string Observacao { get; set; }
        public DateTime DataHoraLog { get; set; }
    }
}

namespace IXTEREN.Acesso.Interfaces
{
    public interface IAuditLogDispatcher
    {
        void RegistrarAuditLog(AuditLog pAuditLog);
    }
}
