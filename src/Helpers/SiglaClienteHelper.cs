using System.Collections.Generic;
using IXTEREN.Clientes;
using static IXTEREN.Acesso.DML.TiposAcesso;

namespace IXTEREN.Acesso.Helpers
{
    public static class SiglaClienteHelper
    {
        /// <summary>
        /// The product databases of the client: consigned loans when it holds a consigned or FGTS
        /// product, consigned card when it holds a card product.
        /// </summary>
        public static IEnumerable<TipoProduto> GetProdutosCliente(Sigla.Clientes pCliente)
        {
            var produtos = new List<TipoProduto>();
            if (pCliente.PossuiProduto(ProdutoIXTEREN.FrontConsig) || pCliente.PossuiProduto(ProdutoIXTEREN.BackConsig)
                || pCliente.PossuiProduto(ProdutoIXTEREN.FrontFgts) || pCliente.PossuiProduto(ProdutoIXTEREN.BackFgts))
                produtos.Add(TipoProduto.EmprestimoConsignado);
            if (pCliente.PossuiProduto(ProdutoIXTEREN.FrontCartao) || pCliente.PossuiProduto(ProdutoIXTEREN.BackCartao))
                produtos.Add(TipoProduto.CartaoConsignado);
            return produtos;
        }
    }
}
