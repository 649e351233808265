/*
 * Reads and writes the access parameters through a dispatcher. Consultar and Atualizar are private
 * and exposed only through the explicit IBoParametrosAcesso implementation, so callers must hold
 * the interface, such as the one Create returns, to use them.
 */
using IXTEREN.Acesso.DAL;
using static IXTEREN.Acesso.DML.TiposAcesso;
using IXTEREN.Acesso.Interfaces;

namespace IXTEREN.Acesso.BLL
{
    public class BoParametrosAcesso : IBoParametrosAcesso
    {
        private readonly IDispatcherParametrosAcesso _dispatcher;

        internal static IBoParametrosAcesso Create(TipoProduto pTipoAcessoProduto)
        {
            return new BoParametrosAcesso(pTipoAcessoProduto);
        }

        public BoParametrosAcesso(TipoProduto pTipoAcessoProduto)
        {
            _dispatcher = new DispatcherParametrosAcesso(pTipoAcessoProduto);
        }

        /// <summary>
        /// Takes any IDispatcherParametrosAcesso in place of the one built from the product type.
        /// Being internal, it is reachable only inside this assembly.
        /// </summary>
        internal BoParametrosAcesso(IDispatcherParametrosAcesso dispatcherParametrosAcesso)
        {
            _dispatcher = dispatcherParametrosAcesso;
        }

        private void Atualizar(IParametrosAcesso pParametros)
        {
            _dispatcher.Atualizar(pParametros);
        }

        private IParametrosAcesso Consultar()
        {
            return _dispatcher.Consultar();
        }

        IParametrosAcesso IBoParametrosAcesso.Consultar()
        {
            return Consultar();
        }

        void IBoParametrosAcesso.Atualizar(IParametrosAcesso parametros)
        {
            Atualizar(parametros);
        }
    }
}
