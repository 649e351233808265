/*
 * Single-method contract to record an AuditLog, extending ITransient.
 */
using IXTEREN.Acesso.Modelos;
using IXTEREN.Clientes;
using IXTEREN.Padrao.Interfaces;

namespace IXTEREN.Acesso.Interfaces
{
	public interface IAuditLog : ITransient
	{
		void RegistrarAuditLog(AuditLog AuditLog);
	}
}
