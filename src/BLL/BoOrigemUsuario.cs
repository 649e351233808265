/*
 * Thin business layer for the links between users and their origins. Each method creates a
 * DispatcherOrigemUsuario for the configured product type and returns its result unchanged, so no
 * state is shared between calls.
 */
using IXTEREN.Acesso.DAL;
using IXTEREN.Acesso.DML;
using static IXTEREN.Acesso.DML.TiposAcesso;
using System.Collections.Generic;

namespace IXTEREN.Acesso.BLL
{
    public class BoOrigemUsuario
    {
        private TipoProduto _tipoAcessoProduto;

        public BoOrigemUsuario(TipoProduto pTipoAcessoProduto)
        {
            _tipoAcessoProduto = pTipoAcessoProduto;
        }

        public OrigemUsuario ConsultarOrigens_Usuario(string pLogin)
        {
            var origemUsuarioDispatcher = new DispatcherOrigemUsuario(_tipoAcessoProduto);
            return origemUsuarioDispatcher.ConsultarOrigens_Usuario(pLogin);
        }

        /// <summary>
        /// Returns the origins of one type for a login, filtered by situation, exactly as the
        /// dispatcher lists them.
        /// </summary>
        public List<Origem> ConsultarOrigens_Usuario(TipoOrigem pTipoOrigemRetorno, string pLogin, TipoSituacao pTipoSituacao)
        {
            var origemUsuarioDispatcher = new DispatcherOrigemUsuario(_tipoAcessoProduto);
            return origemUsuarioDispatcher.ConsultarOrigens_Usuario(pTipoOrigemRetorno, pLogin, pTipoSituacao);
        }

        /// <summary>
        /// Lists the users of the promotora with this code, limited to the requested origin type.
        /// </summary>
        public Usuarios ConsultarUsuariosPromotora(int pCodigoPromotora, TipoOrigem pTipoOrigemRetorno)
        {
            var origemUsuarioDispatcher = new DispatcherOrigemUsuario(_tipoAcessoProduto);
            return origemUsuarioDispatcher.ConsultarUsuariosPromotora(pCodigoPromotora, pTipoOrigemRetorno);
        }

        /// <summary>
        /// Removes the origin links of the user with this code, through the same dispatcher as the
        /// lookups.
        /// </summary>
        public void ExcluirOrigemUsuario(int pCodigoUsuario)
        {
            var origemUsuarioDispatcher = new DispatcherOrigemUsuario(_tipoAcessoProduto);
            origemUsuarioDispatcher.ExcluirOrigemUsuario(pCodigoUsuario);
        }
    }
}
