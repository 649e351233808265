/*
 * Thin business layer for the per-routine parameters. Each method creates a
 * DispatcherParametrosRotina for the configured product type, and the insert and update methods
 * send one dispatcher call per item.
 */
using IXTEREN.Acesso.DAL.Dispatchers.ParametrosRotina;
using IXTEREN.Acesso.DML;
using IXTEREN.Acesso.DML.Interfaces;
using static IXTEREN.Acesso.DML.TiposAcesso;
using System.Collections.Generic;

namespace IXTEREN.Acesso.BLL
{
    public class BoParametrosRotina
    {
        private readonly TipoProduto _tipoAcessoProduto;

        public BoParametrosRotina(TipoProduto tipoAcessoProduto)
        {
            _tipoAcessoProduto = tipoAcessoProduto;
        }

        /// <summary>
        /// Lists every parameter stored under the routine name.
        /// </summary>
        public List<IParametroRotina> ListarParametrosRotina(string pNomeRotina)
        {
            var dispatcher = new DispatcherParametrosRotina(_tipoAcessoProduto);
            return dispatcher.ListarParametrosRotina(pNomeRotina);
        }

        /// <summary>
        /// Looks parameters up by sequence number and not by routine name.
        /// </summary>
        public List<IParametroRotina> ListarParametrosRotinaSeq(int pSeq)
        {
            var dispatcher = new DispatcherParametrosRotina(_tipoAcessoProduto);
            return dispatcher.ListarParametrosRotinaSequence(pSeq);
        }

        public ParametrosRotina ConsultarParametrosRotina(string pNomeRotina)
        {
            var dispatcher = new DispatcherParametrosRotina(_tipoAcessoProduto);
            return dispatcher.ConsultarParametrosRotina(pNomeRotina);
        }

        /// <summary>
        /// A null list is ignored with no error. Each item is inserted separately with string.Empty
        /// in the fifth argument, in list order.
        /// </summary>
        public void IncluirParametrosRotina(List<IXTEREN.Util.DML.ParametrosRotina> pParametrosRotina)
        {
            if (pParametrosRotina == null)
                return;

            var dispatcher = new DispatcherParametrosRotina(_tipoAcessoProduto);
            foreach (var parametroRotina in pParametrosRotina)
            {
                dispatcher.IncluirParametrosRotina(parametroRotina.NomeRotina, parametroRotina.Sequencial,
                    parametroRotina.NomeParametro, parametroRotina.DescricaoParametro, string.Empty,
                    parametroRotina.SistemaParametro);
            }
        }

        /// <summary>
        /// Sends one update per key, with the key as the parameter name and the value as its new
        /// value. pParametros must not be null, because it is enumerated without a check.
        /// </summary>
        public void AtualizarParametroRotina(string pNomeRotina, Dictionary<string, string> pParametros)
        {
            var dispatcher = new DispatcherParametrosRotina(_tipoAcessoProduto);
            foreach (var parametro in pParametros)
                dispatcher.AtualizarParametroRotina(pNomeRotina, parametro.Key, parametro.Value);
        }
    }
}
