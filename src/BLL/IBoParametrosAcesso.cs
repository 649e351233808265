/*
 * Reads and updates access parameters; Atualizar is internal, so only this assembly can call it.
 */
using IXTEREN.Acesso.Interfaces;

namespace IXTEREN.Acesso.BLL
{
	public interface IBoParametrosAcesso
	{
		IParametrosAcesso Consultar();
		internal void Atualizar(IParametrosAcesso parametros);
	}
}
