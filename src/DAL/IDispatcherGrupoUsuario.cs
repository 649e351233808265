/*
 * Data-access contract behind the user-group operations. It declares only the fullest alteration
 * and inclusion signatures, which take a TipoUsuario and both hours, and routine lookup only by
 * group plus system name. Business overloads with fewer parameters must supply the rest before
 * calling here.
 */
using IXTEREN.Acesso.DML;
using static IXTEREN.Acesso.DML.TiposAcesso;

namespace IXTEREN.Acesso.DAL
{
	public interface IDispatcherGrupoUsuario
	{
		void AlterarGrupoUsuario(int pCodigoGrupo, string pNomeGrupo, TipoAcessoUsuario pTipoAcesso, bool pAuditoria, TipoUsuario pTipoUsuario, string pUsuCad, string pIPlogado, string pHoraInicial, string pHoraFinal, int pCodMat, string pStatus);
		void AlterarStatusGrupoUsuario(int pCodigoGrupo, string pUsuCad, string pIPlogado, string pStatus);
		GrupoUsuario ConsultarGrupoUsuario(int pCodigoGrupo);
		/// <summary>
		/// Shares its name and status filters with the count on the next line; keep them in step
		/// when paging.
		/// </summary>
		GruposUsuario ConsultarGrupo_ListaPaginada(string pNomeGrupo, TipoSituacao pStatus, int pStartRow, int pMaxRows);
		int ConsultarGrupo_QtdListaPaginada(string pNomeGrupo, TipoSituacao pStatus);
		GruposUsuario ConsultarListaGrupoUsuario(TipoAcessoUsuario pTipoAcesso, TipoSituacao pStatus);
		Rotinas ConsultarRotinasGrupoUsuario(int pCodigoGrupo, string pNomeSistema);
		void ExcluirRotinaGrupoUsuario(int pCodigoGrupo, string pNomeSistema);
		int IncluirGrupoUsuario(string pNomeGrupo, TipoAcessoUsuario pTipoAcesso, bool pAuditoria, TipoUsuario pTipoUsuario, string pHoraInicial, string pHoraFinal, int pCodMat);
	}
}
