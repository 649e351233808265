using IXTEREN.Acesso.DAL;
using IXTEREN.Acesso.DML;
using IXTEREN.Dados;
using IXTEREN.Padrao.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace IXTEREN.Acesso.BLL
{
    /// <summary>
    /// Business facade for user groups and their routines per system. Most calls go straight to the
    /// group dispatcher; the routine queries add filtering and de-duplication here.
    /// </summary>
    public class BoGrupoUsuario : IExtrairDadosCSV, IBoGrupoUsuario
    {
        private readonly TiposAcesso.TipoProduto _tipoAcessoProduto;
        private readonly IDispatcherGrupoUsuario _dispatcherGrupoUsuario;

        public BoGrupoUsuario(TiposAcesso.TipoProduto pTipoAcessoProduto, IDispatcherGrupoUsuario pDispatcherGrupoUsuario = null)
        {
            _tipoAcessoProduto = pTipoAcessoProduto;
            // A dispatcher can be injected, for example in tests; when none is given, one is built
            // for the same product type so every call hits the same product's data.
            _dispatcherGrupoUsuario = pDispatcherGrupoUsuario ?? new DispatcherGrupoUsuario(_tipoAcessoProduto);
        }

        /// <summary>
        /// Rotina - [IncluirGrupoUsuario]
        /// </summary>
        /// <param name="pNomeGrupo">Nome do Grupo do Usuario</param>
        /// <param name="pTipoAcesso">Tipo do Acesso</param>
        /// <param name="pAuditoria">Leitura/Gravação ?</param>
        /// <param name="pCodMat">Código Administrador/Usuário</param>
        /// <returns>Id do Grupo do Usuário</returns>
        public int IncluirGrupoUsuario(string pNomeGrupo, TiposAcesso.TipoAcessoUsuario pTipoAcesso, bool pAuditoria, int pCodMat)
        {
            // Short form: the user type is set to NaoDefinido and both hours are empty strings.
            return IncluirGrupoUsuario(pNomeGrupo, pTipoAcesso, pAuditoria, TiposAcesso.TipoUsuario.NaoDefinido, string.Empty, string.Empty, pCodMat);
        }

        /// <summary>
        /// Rotina - [IncluirGrupoUsuario]
        /// </summary>
        /// <param name="pNomeGrupo">Nome do Grupo do Usuario</param>
        /// <param name="pTipoAcesso">Tipo do Acesso</param>
        /// <param name="pAuditoria">Leitura/Gravação ?</param>
        /// <param name="pCodMat">Código Administrador/Usuário</param>
        /// <returns>Id do Grupo do Usuário</returns>
        public int IncluirGrupoUsuario(string pNomeGrupo, TiposAcesso.TipoAcessoUsuario pTipoAcesso, bool pAuditoria, TiposAcesso.TipoUsuario pTipoUsuario, string pHoraInicial, string pHoraFinal, int pCodMat)
        {
            return _dispatcherGrupoUsuario.IncluirGrupoUsuario(pNomeGrupo, pTipoAcesso, pAuditoria, pTipoUsuario, pHoraInicial, pHoraFinal, pCodMat);
        }

        /// <summary>
        /// Rotina - [AlterarGrupoUsuario]
        /// </summary>
        /// <param name="pCodigoGrupo">Código do Grupo do Usuario</param>
        /// <param name="pNomeGrupo">Nome do Grupo do Usuario</param>
        /// <param name="pTipoAcesso">Tipo do Acesso</param>
        /// <param name="pAuditoria">Leitura/Gravação ?</param>
        /// <param name="pUsuCad">Usuário logado no sistema</param>
        /// <param name="pIPlogado">IP do Usuario Logado no sistema</param>
        /// <param name="pCodMat">Código da matrícula do usuário</param>
        public void AlterarGrupoUsuario(int pCodigoGrupo, string pNomeGrupo, TiposAcesso.TipoAcessoUsuario pTipoAcesso, bool pAuditoria, string pUsuCad, string pIPlogado, string pHoraInicial, string pHoraFinal, int pCodMat, string pStatus)
        {
            // Short form: the user type is set to NaoDefinido; every other argument is passed
            // through unchanged.
            AlterarGrupoUsuario(pCodigoGrupo, pNomeGrupo, pTipoAcesso, pAuditoria, TiposAcesso.TipoUsuario.NaoDefinido, pUsuCad, pIPlogado, pHoraInicial, pHoraFinal, pCodMat, pStatus);
        }

        /// <summary>
        /// Rotina - [AlterarGrupoUsuario]
        /// </summary>
        /// <param name="pCodigoGrupo">Código do Grupo do Usuario</param>
        /// <param name="pNomeGrupo">Nome do Grupo do Usuario</param>
        /// <param name="pTipoAcesso">Tipo do Acesso</param>
        /// <param name="pAuditoria">Leitura/Gravação ?</param>
        /// <param name="pUsuCad">Usuário logado no sistema</param>
        /// <param name="pIPlogado">IP do Usuario Logado no sistema</param>
        /// <param name="pCodMat">Código da matrícula do usuário</param>
        public void AlterarGrupoUsuario(int pCodigoGrupo, string pNomeGrupo, TiposAcesso.TipoAcessoUsuario pTipoAcesso, bool pAuditoria, TiposAcesso.TipoUsuario pTipoUsuario, string pUsuCad, string pIPlogado, string pHoraInicial, string pHoraFinal, int pCodMat, string pStatus)
        {
            _dispatcherGrupoUsuario.AlterarGrupoUsuario(pCodigoGrupo, pNomeGrupo, pTipoAcesso, pAuditoria, pTipoUsuario, pUsuCad, pIPlogado, pHoraInicial, pHoraFinal, pCodMat, pStatus);
        }

        public void AlterarStatusGrupoUsuario(int pCodigoGrupo, string pUsuCad, string pIPlogado, string pStatus)
        {
            _dispatcherGrupoUsuario.AlterarStatusGrupoUsuario(pCodigoGrupo, pUsuCad, pIPlogado, pStatus);
        }

        /// <summary>
        /// Rotina - [GrupoUsuarioListaPaginada_S_1]
        /// </summary>
        /// <param name="pNomeGrupo">Nome do Grupo do Usuario</param>
        /// <param name="pStatus">Status T/A/I</param>
        /// <param name="pStartRow">Posição da primeira linha retornada</param>
        /// <param name="pMaxRows">Número de linhas retornada</param>
        public GruposUsuario ConsultarGrupo_ListaPaginada(string pNomeGrupo, TiposAcesso.TipoSituacao pStatus, int pStartRow, int pMaxRows)
        {
            return _dispatcherGrupoUsuario.ConsultarGrupo_ListaPaginada(pNomeGrupo, pStatus, pStartRow, pMaxRows);
        }

        /// <summary>
        /// Rotina - [GrupoUsuarioListaPaginada_S_2]
        /// </summary>
        /// <param name="pNomeGrupo">Nome do Grupo do Usuario</param>
        /// <param name="pStatus">Status T/A/I</param>
        public int ConsultarGrupo_QtdListaPaginada(string pNomeGrupo, TiposAcesso.TipoSituacao pStatus)
        {
            return _dispatcherGrupoUsuario.ConsultarGrupo_QtdListaPaginada(pNomeGrupo, pStatus);
        }

        /// <summary>
        /// Rotina - [GrupoUsuario_S_2]
        /// </summary>
        /// <param name="pCodigoGrupo">Código do Grupo do Usuario</param>
        public GrupoUsuario ConsultarGrupoUsuario(int pCodigoGrupo)
        {
            return _dispatcherGrupoUsuario.ConsultarGrupoUsuario(pCodigoGrupo);
        }

        /// <summary>
        /// Rotina - [GrupoUsuario_S_1]
        /// </summary>
        /// <param name="pTipoAcesso">Tipo do Acesso</param>
        public GruposUsuario ConsultarListaGrupoUsuario(TiposAcesso.TipoAcessoUsuario pTipoAcesso, TiposAcesso.TipoSituacao pStatus)
        {
            return _dispatcherGrupoUsuario.ConsultarListaGrupoUsuario(pTipoAcesso, pStatus);
        }

        /// <summary>
        /// Makes the same call as ConsultarListaGrupoUsuario, so both methods return the same
        /// result for the same arguments.
        /// </summary>
        public GruposUsuario ConsultarListaGrupoUsuarioCadeia(TiposAcesso.TipoAcessoUsuario pTipoAcesso, TiposAcesso.TipoSituacao pStatus)
        {
            return _dispatcherGrupoUsuario.ConsultarListaGrupoUsuario(pTipoAcesso, pStatus);
        }

        /// <summary>
        /// Rotina - [GrupoUsuario_S_3]
        /// </summary>
        /// <param name="pCodigoGrupo">Código do Grupo do Usuario</param>
        /// <param name="pNomeSistema">Nome do Sitema</param>
        public Rotinas ConsultarRotinasGrupoUsuario(int pCodigoGrupo, string pNomeSistema)
        {
            return _dispatcherGrupoUsuario.ConsultarRotinasGrupoUsuario(pCodigoGrupo, pNomeSistema);
        }

        /// <summary>
        /// Consulta todas as rotinas do grupo sem filtro de sistema
        /// </summary>
        public DML.Rotinas ConsultarRotinasGrupoUsuario(int pCodigoGrupo)
        {
            // An empty system name is passed here to mean no system filter.
            return _dispatcherGrupoUsuario.ConsultarRotinasGrupoUsuario(pCodigoGrupo, string.Empty);
        }

        /// <summary>
        /// Consulta rotinas de um grupo filtrando por sistema
        /// </summary>
        public DML.Rotinas ConsultarRotinasGrupoPorSistema(int pCodigoGrupo, string pSistema)
        {
            // All of the group's routines are fetched unfiltered, and the system filter is applied
            // in memory below.
            var result = _dispatcherGrupoUsuario.ConsultarRotinasGrupoUsuario(pCodigoGrupo, string.Empty);
            // A blank system name yields an empty list, not every routine, so callers must always
            // name a system.
            if (result == null || result.Count == 0 || string.IsNullOrWhiteSpace(pSistema))
                return new DML.Rotinas();

            // The system name is compared ignoring case, so "Vendas" and "VENDAS" both match.
            return new DML.Rotinas(result.Where(x => string.Equals(x.NomeSistema, pSistema, StringComparison.OrdinalIgnoreCase)).ToList());
        }

        /// <summary>
        /// Consulta todas as rotinas dos grupos informados, sem duplicar rotina+sistema
        /// </summary>
        /// <param name="pGruposUsuario">Coleção de grupos do usuário</param>
        /// <returns>Rotinas consolidadas</returns>
        public DML.Rotinas ConsultarRotinasDosGrupos(GruposUsuario pGruposUsuario)
        {
            // An empty collection, never null, is returned for null or empty input, so callers can
            // iterate without checks.
            DML.Rotinas rotinas = new DML.Rotinas();
            if (pGruposUsuario == null || pGruposUsuario.Count == 0) return rotinas;

            foreach (GrupoUsuario grupo in pGruposUsuario)
            {
                DML.Rotinas rotinasGrupo = _dispatcherGrupoUsuario.ConsultarRotinasGrupoUsuario(grupo.CodigoGrupo, string.Empty);
                if (rotinasGrupo == null || rotinasGrupo.Count == 0)
                    continue;

                foreach (DML.Rotina rotina in rotinasGrupo)
                {
                    // Two routines are duplicates only when routine name and system name both
                    // match exactly; case matters here, unlike the per-system version. The first
                    // occurrence in group order is kept. Exists rescans the result for each
                    // routine, so the cost grows with the square of the result size.
                    bool existe = rotinas.Exists(a => a.NomeRotina == rotina.NomeRotina && a.NomeSistema == rotina.NomeSistema);
                    if (!existe) rotinas.Add(rotina);
                }
            }

            return rotinas;
        }

        /// <summary>
        /// Consulta rotinas dos grupos filtrando por sistema e removendo duplicidade
        /// </summary>
        /// <param name="pGruposUsuario">Coleção de grupos do usuário</param>
        /// <param name="pSistema">Nome do sistema</param>
        /// <returns>Rotinas consolidadas do sistema</returns>
        public DML.Rotinas ConsultarRotinasDosGruposPorSistema(GruposUsuario pGruposUsuario, string pSistema)
        {
            DML.Rotinas rotinas = new DML.Rotinas();
            if (pGruposUsuario == null || pGruposUsuario.Count == 0 || string.IsNullOrWhiteSpace(pSistema))
                return rotinas;

            // Keys ignore case, so routines that differ only in case count as one.
            HashSet<string> chaves = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (GrupoUsuario grupo in pGruposUsuario)
            {
                DML.Rotinas rotinasGrupo = _dispatcherGrupoUsuario.ConsultarRotinasGrupoUsuario(grupo.CodigoGrupo, string.Empty);
                if (rotinasGrupo == null || rotinasGrupo.Count == 0)
                    continue;

                foreach (DML.Rotina rotina in rotinasGrupo)
                {
                    if (!string.Equals(rotina.NomeSistema, pSistema, StringComparison.OrdinalIgnoreCase))
                        continue;

                    // The key puts the system first and joins with "|". With system "Vendas" and
                    // routine "Pedido" the key is "Vendas|Pedido".
                    string chave = rotina.NomeSistema + "|" + rotina.NomeRotina;
                    // HashSet.Add returns false for a key already seen, so only the first routine
                    // per key is kept.
                    if (chaves.Add(chave))
                        rotinas.Add(rotina);
                }
            }

            return rotinas;
        }

        /// <summary>
        /// Rotina - [Rotina_I_1]
        /// </summary>
        /// <param name="pCodigoGrupo">Código do Grupo do Usuario</param>
        /// <param name="pRotinas">Rotinas x Sistema</param>
        public void IncluirRotinaGrupoUsuario(int pCodigoGrupo, Rotinas pRotinas)
        {
            // A separate dispatcher is used so that it can join the transaction; the injected
            // _dispatcherGrupoUsuario is not used here.
            DispatcherGrupoUsuario dispGrupo = new DispatcherGrupoUsuario(_tipoAcessoProduto);
            DispatcherTransacionalJD dispTra = new DispatcherTransacionalJD(_tipoAcessoProduto);
            dispTra.AddDispatcher(dispGrupo);
            // The deletes and inserts below run in one transaction, so a failure leaves the
            // group's previous routines in place.
            dispTra.BeginTrans();

            try
            {
                string stSistema = string.Empty;
                // Replaces the group's routines system by system. A system's existing routines are
                // deleted when that system first appears, then the new ones are inserted. This
                // relies on pRotinas being grouped by NomeSistema: if a system shows up again
                // after another one, its earlier inserts are deleted. Systems not present in
                // pRotinas keep their routines.
                foreach (Rotina rotina in pRotinas)
                {
                    // stSistema starts empty, so the first routine always triggers a delete unless
                    // its system name is also empty.
                    if (stSistema != rotina.NomeSistema)
                    {
                        stSistema = rotina.NomeSistema;
                        dispGrupo.ExcluirRotinaGrupoUsuario(pCodigoGrupo, rotina.NomeSistema);
                    }

                    dispGrupo.IncluirRotinaGrupoUsuario(pCodigoGrupo, rotina.NomeSistema, rotina.NomeRotina);
                }

                dispTra.Commit();
            }
            catch (Exception ex)
            {
                // The rollback runs before the exception is rethrown, so the caller sees the
                // original error only after the transaction has been undone.
                dispTra.Rollback();
                throw ex;
            }
        }

        /// <summary>
        /// Rotina - [Rotina_D_1]
        /// </summary>
        /// <param name="pCodigoGrupo">Código do Grupo do Usuario</param>
        /// <param name="pNomeSistema">Nome do Sitema</param>
        public void ExcluirRotinaGrupoUsuario(int pCodigoGrupo, string pNomeSistema)
        {
            _dispatcherGrupoUsuario.ExcluirRotinaGrupoUsuario(pCodigoGrupo, pNomeSistema);
        }


        #region Interface
        public DataSet GetDataSetToCSV(string pLoginUsuario)
        {
            // A new dispatcher is built on every call, and the injected one is not used.
            return new DispatcherGrupoUsuario(_tipoAcessoProduto).GetDataSetToCSV(pLoginUsuario);
        }
        #endregion
    }
}
