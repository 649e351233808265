/*
 * Internal data-access pair to read and write access parameters.
 */
using IXTEREN.Acesso.Interfaces;

namespace IXTEREN.Acesso.DAL
{
	internal interface IDispatcherParametrosAcesso
	{
		IParametrosAcesso Consultar();
		void Atualizar(IParametrosAcesso parametros);
	}
}
