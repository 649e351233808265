/*
 * Lists the systems available for the product type given at construction, building a new
 * DispatcherSistemas on each call and returning its result unchanged.
 */
using IXTEREN.Acesso.DAL;
using IXTEREN.Acesso.DML;
using static IXTEREN.Acesso.DML.TiposAcesso;

namespace IXTEREN.Acesso.BLL
{
    public class BoSistemas
    {
        private TipoProduto _tipoAcessoProduto;
        public BoSistemas(TipoProduto pTipoAcessoProduto)
        {
            _tipoAcessoProduto = pTipoAcessoProduto;
        }

        public Sistemas ConsultarSistemasDisponiveis()
        {
            DispatcherSistemas dispatcherSistemas = new DispatcherSistemas(_tipoAcessoProduto);

            return dispatcherSistemas.ConsultarSistemasDisponiveis();
        }
    }
}
