using IXTEREN.Acesso.DAL;
using IXTEREN.Acesso.DML;

namespace IXTEREN.Acesso.BLL
{
    /// <summary>
    /// Facade for the client IPs allowed to connect; every call goes to a single dispatcher bound
    /// to the product given at construction.
    /// </summary>
    public class BoIPsAcesso
    {
        private readonly DispatcherIPsAcesso _dspIpAcesso;

        public BoIPsAcesso(TiposAcesso.TipoProduto pTipoAcessoProduto)
        {
            _dspIpAcesso = new DispatcherIPsAcesso(pTipoAcessoProduto);
        }

        /// <summary>
        /// Inclui um ip de origem valido para o acesso do Acessador.
        /// </summary>
        /// <param name="pIP">ip de origem válido para acesso. Qualquer ip de origem será aceito se for enviado '*.*.*.*'</param>
        public void IncluirIPAcesso(string pIP, string descricao)
        {
            // Going by the doc comment, the pattern '*.*.*.*' lets any source IP through, so
            // adding it removes the restriction entirely.
            _dspIpAcesso.IncluirIPAcesso(pIP, descricao);
        }

        /// <summary>
        /// Altera um ip de origem valido para o acesso do Acessador.
        /// </summary>
        /// <param name="pID">Número inteiro do ip a ser alterado</param>
        /// <param name="pIP">ip de origem válido para acesso. Qualquer ip de origem será aceito se for enviado '*.*.*.*'</param>
        public void AlterarIPAcesso(int pID, string pIP, string descricao)
        {
            // The entry is found by its numeric id, not by IP, so the address itself can be
            // changed.
            _dspIpAcesso.AlterarIPAcesso(pID, pIP, descricao);
        }

        /// <summary>
        /// Exclui um ip autorizado no banco de dados para acesso do Acessador.
        /// </summary>
        /// <param name="pID">Número inteiro do ip a ser excluído</param>
        public void ExcluirIPAcesso(int pID)
        {
            _dspIpAcesso.ExcluirIPAcesso(pID);
        }

        /// <summary>
        /// Pesquisa ips de origem no banco de dados para acesso do Acessador.
        /// </summary>
        /// <param name="pIP">ip de origem que se deseja verificar se existe na base do acessador</param>
        /// <returns>Coleção dos ips cadastrados na base do Acessador</returns>
        public IPsAcesso ObterIPsAcesso(string pIP)
        {
            return _dspIpAcesso.ObterIPsAcesso(pIP);
        }

        public IPAcesso ObterIPPorID(int id)
        {
            return _dspIpAcesso.ObterIPPorID(id);
        }

        /// <summary>
        /// Retorna a Consulta de Ips
        /// </summary>
        /// <param name="pIP">IP</param>
        public IPsAcesso ConsultarIPsAcesso_ListaPaginada(string pIP, int pStartRow, int pMaxRows)
        {
            // pStartRow and pMaxRows select the page. Use ConsultarIPsAcesso_QtdListaPaginada with
            // the same pIP to get the total row count.
            return _dspIpAcesso.ConsultarIPsAcesso_ListaPaginada(pIP, pStartRow, pMaxRows);
        }

        /// <summary>
        /// Retorna a Quantidade Total de Ips
        /// </summary>
        /// <param name="pIP">IP</param>
        public int ConsultarIPsAcesso_QtdListaPaginada(string pIP)
        {
            return _dspIpAcesso.ConsultarIPsAcesso_QtdListaPaginada(pIP);
        }
    }
}
