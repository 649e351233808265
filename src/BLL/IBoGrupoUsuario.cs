/*
 * Declares the business-layer contract for user groups. It covers creating, altering and changing
 * the status of groups, filtered and paged group queries, and reading, removing and adding the
 * routines assigned to groups. Paging takes a start row and a maximum row count, and a separate
 * count method takes the same filters to give the total.
 */
using System.Data;
using IXTEREN.Acesso.DML;
using static IXTEREN.Acesso.DML.TiposAcesso;

namespace IXTEREN.Acesso.BLL
{
	public interface IBoGrupoUsuario
	{

		void AlterarGrupoUsuario(int pCodigoGrupo, string pNomeGrupo, TipoAcessoUsuario pTipoAcesso, bool pAuditoria, string pUsuCad, string pIPlogado, string pHoraInicial, string pHoraFinal, int pCodMat, string pStatus);

		/// <summary>
		/// Only this overload, which takes a TipoUsuario, has a matching member on
		/// IDispatcherGrupoUsuario.
		/// </summary>
		void AlterarGrupoUsuario(int pCodigoGrupo, string pNomeGrupo, TipoAcessoUsuario pTipoAcesso, bool pAuditoria, TipoUsuario pTipoUsuario, string pUsuCad, string pIPlogado, string pHoraInicial, string pHoraFinal, int pCodMat, string pStatus);

		void AlterarStatusGrupoUsuario(int pCodigoGrupo, string pUsuCad, string pIPlogado, string pStatus);

		GrupoUsuario ConsultarGrupoUsuario(int pCodigoGrupo);

		/// <summary>
		/// Pair this with ConsultarGrupo_QtdListaPaginada, using the same name and status filters,
		/// so page bounds and the total agree.
		/// </summary>
		GruposUsuario ConsultarGrupo_ListaPaginada(string pNomeGrupo, TipoSituacao pStatus, int pStartRow, int pMaxRows);

		int ConsultarGrupo_QtdListaPaginada(string pNomeGrupo, TipoSituacao pStatus);

		GruposUsuario ConsultarListaGrupoUsuario(TipoAcessoUsuario pTipoAcesso, TipoSituacao pStatus);

		GruposUsuario ConsultarListaGrupoUsuarioCadeia(TipoAcessoUsuario pTipoAcesso, TipoSituacao pStatus);

		/// <summary>
		/// Takes a whole GruposUsuario collection instead of a single group code.
		/// </summary>
		Rotinas ConsultarRotinasDosGrupos(GruposUsuario pGruposUsuario);

		Rotinas ConsultarRotinasDosGruposPorSistema(GruposUsuario pGruposUsuario, string pSistema);

		Rotinas ConsultarRotinasGrupoPorSistema(int pCodigoGrupo, string pSistema);

		Rotinas ConsultarRotinasGrupoUsuario(int pCodigoGrupo);

		Rotinas ConsultarRotinasGrupoUsuario(int pCodigoGrupo, string pNomeSistema);

		void ExcluirRotinaGrupoUsuario(int pCodigoGrupo, string pNomeSistema);

		/// <summary>
		/// Only member that needs System.Data: it returns a DataSet for the given login.
		/// </summary>
		DataSet GetDataSetToCSV(string pLoginUsuario);

		int IncluirGrupoUsuario(string pNomeGrupo, TipoAcessoUsuario pTipoAcesso, bool pAuditoria, int pCodMat);

		int IncluirGrupoUsuario(string pNomeGrupo, TipoAcessoUsuario pTipoAcesso, bool pAuditoria, TipoUsuario pTipoUsuario, string pHoraInicial, string pHoraFinal, int pCodMat);

		void IncluirRotinaGrupoUsuario(int pCodigoGrupo, Rotinas pRotinas);
	}
}
