using System.Collections.Generic;
using IXTEREN.Acesso.DML;
using IXTEREN.Util;
using IXTEREN.Padrao.Exceptions;

namespace IXTEREN.Acesso.BLL
{
    /// <summary>
    /// Business layer for approval levels; each call builds a new dispatcher for the product given
    /// at construction, so calls do not share a transaction.
    /// </summary>
    public class BoAlcadaEsteira
    {
        private DML.TiposAcesso.TipoProduto _tipoAcessoProduto;

        public BoAlcadaEsteira(DML.TiposAcesso.TipoProduto pTipoAcessoProduto)
        {
            _tipoAcessoProduto = pTipoAcessoProduto;
        }

        /// <summary>
        /// Método para inclusão de uma nova alçada.
        /// </summary>
        /// <param name="pNomeAlcada">Nome da nova alçada.</param>
        /// <param name="pTipoCalculoAlcada">Tipo de cálculo da alçada.</param>
        /// <param name="pValorAlcada">Valor da alçada.</param>
        /// <param name="pFases">Fases que a esteira está presente.</param>
        /// <param name="pTipoAcessoAlcada">Tipo da alçada.</param>
        /// <param name="pCodigoUsuario">Código do usuário que incluiu/alterou a alçada.</param>
        public int IncluirAlcadaEsteira(string pNomeAlcada, DML.TiposAcesso.TipoCalculoAlcada pTipoCalculoAlcada, double pValorAlcada,
                                        List<string> pFases, DML.TiposAcesso.TipoAcessoUsuario pTipoAcessoAlcada, int pCodigoUsuario)
        {
            DAL.DispatcherAlcadaEsteira dspAlcada = new DAL.DispatcherAlcadaEsteira(_tipoAcessoProduto);
            string fases = string.Empty;
            // Joins the non-blank phases with a trailing separator, e.g. ["A", " ", "B"] becomes
            // "A;B;"; an empty list gives an empty string, and a null list throws.
            foreach (string fase in pFases)
            {
                if (!string.IsNullOrWhiteSpace(fase))
                    fases = fases + fase + ";";
            }
            return dspAlcada.IncluirAlcadaEsteira(pNomeAlcada, pTipoCalculoAlcada, pValorAlcada, fases, pTipoAcessoAlcada, pCodigoUsuario);
        }

        /// <summary>
        /// Método para alteração de uma alçada.
        /// </summary>
        /// <param name="pCodigoAlcada">Código da alçada.</param>
        /// <param name="pNomeAlcada">Nome da alçada.</param>
        /// <param name="pTipoCalculoAlcada">Tipo do cálculo da alçada.</param>
        /// <param name="pValorAlcada">Valor da alçada.</param>
        /// <param name="pFases">Fases que a esteira está presente.</param>
        /// <param name="pTipoAcessoAlcada">Tipo da alçada.</param>
        /// <param name="pCodigoUsuario">Código do usuário que alterou a alçada.</param>
        public void AlterarAlcadaEsteira(int pCodigoAlcada, string pNomeAlcada, DML.TiposAcesso.TipoCalculoAlcada pTipoCalculoAlcada,
                                         double pValorAlcada, List<string> pFases, DML.TiposAcesso.TipoAcessoUsuario pTipoAcessoAlcada, int pCodigoUsuario)
        {
            DAL.DispatcherAlcadaEsteira dspAlcada = new DAL.DispatcherAlcadaEsteira(_tipoAcessoProduto);
            string fases = string.Empty;
            // Same phase encoding as inclusion, so stored values stay comparable.
            foreach (string fase in pFases)
            {
                if (!string.IsNullOrWhiteSpace(fase))
                    fases = fases + fase + ";";
            }
            dspAlcada.AlterarAlcadaEsteira(pCodigoAlcada, pNomeAlcada, pTipoCalculoAlcada, pValorAlcada, fases, pTipoAcessoAlcada, pCodigoUsuario);
        }

        /// <summary>
        /// Método para consulta de uma alçada.
        /// </summary>
        /// <param name="pCodigoAlcada">Código da alçada a ser buscada.</param>
        public AlcadaEsteira ConsultarAlcada(int pCodigoAlcada)
        {
            DAL.DispatcherAlcadaEsteira dspAlcada = new DAL.DispatcherAlcadaEsteira(_tipoAcessoProduto);
            return dspAlcada.ConsultarAlcada(pCodigoAlcada);
        }

        /// <summary>
        /// Método para consulta de lista de alçadas.
        /// </summary>
        /// <param name="pTipoAcessoUsuario">Filtro para consulta com tipo de usuário.</param>
        public AlcadasEsteira ConsultarListaAlcadas(DML.TiposAcesso.TipoAcessoUsuario pTipoAcessoUsuario)
        {
            DAL.DispatcherAlcadaEsteira dspAlcada = new DAL.DispatcherAlcadaEsteira(_tipoAcessoProduto);
            return dspAlcada.ConsultarListaAlcadas(pTipoAcessoUsuario);
        }

        /// <summary>
        /// Método para consulta de uma lista paginada com parâmetros específicos.
        /// </summary>
        /// <param name="pNomeAlcada">Filtro para busca por um nome específico.</param>
        /// <param name="pStartRow">Linha inicial dos itens da consulta.</param>
        /// <param name="pMaxRows">Linha final dos itens da consulta.</param>
        public AlcadasEsteira ConsultarAlcadas_ListaPaginada(string pNomeAlcada, int pStartRow, int pMaxRows)
        {
            DAL.DispatcherAlcadaEsteira dspAlcada = new DAL.DispatcherAlcadaEsteira(_tipoAcessoProduto);
            return dspAlcada.ConsultarAlcadas_ListaPaginada(pNomeAlcada, pStartRow, pMaxRows);
        }

        /// <summary>
        /// Método para consultar a quantidade de itens na lista paginada.
        /// </summary>
        public int ConsultarAlcadas_QtdListaPaginada(string pNomeAlcada)
        {
            DAL.DispatcherAlcadaEsteira dspAlcada = new DAL.DispatcherAlcadaEsteira(_tipoAcessoProduto);
            return dspAlcada.ConsultarAlcadas_QtdListaPaginada(pNomeAlcada);
        }
    }
}
