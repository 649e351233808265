/*
 * Reads and writes the Log API rule catalog through stored procedures, one procedure per
 * operation, each called with a positional parameter array through AcessoTabelasJD. Consultar
 * fetches five result sets in one call and hands them to PreencherCatalogo. PreencherCatalogo
 * builds the rules first and indexes them by application and rule key. It then attaches aliases,
 * products and integrations from the next three sets and reads the configuration row last. The
 * write methods are single calls, except SubstituirRelacionamentos, which deletes a rule's
 * relationships and then inserts each given value in turn.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IXTEREN.Acesso.DML;

namespace IXTEREN.Acesso.DAL
{
    internal class DispatcherCatalogoLogApi : DispatcherBaseJD, IDispatcherCatalogoLogApi
    {
        private const string ProcCatalogoConsultar = "IXTEREN_SP_LOG_API_CATALOGO_CONSULTAR_V1";
        private const string ProcConfiguracaoAlterar = "IXTEREN_SP_LOG_API_CONFIGURACAO_ALTERAR_V1";
        private const string ProcAplicacaoGarantir = "IXTEREN_SP_LOG_API_APLICACAO_GARANTIR_V1";
        private const string ProcRegraSalvar = "IXTEREN_SP_LOG_API_REGRA_SALVAR_V1";
        private const string ProcRelacionamentosExcluir = "IXTEREN_SP_LOG_API_REGRA_RELACIONAMENTOS_EXCLUIR_V1";
        private const string ProcAliasIncluir = "IXTEREN_SP_LOG_API_REGRA_ALIAS_INCLUIR_V1";
        private const string ProcProdutoIncluir = "IXTEREN_SP_LOG_API_REGRA_PRODUTO_INCLUIR_V1";
        private const string ProcIntegracaoIncluir = "IXTEREN_SP_LOG_API_REGRA_INTEGRACAO_INCLUIR_V1";
        private const string ProcStatusAlterar = "IXTEREN_SP_LOG_API_REGRA_STATUS_ALTERAR_V1";
        private const string ProcSincronizacaoFinalizar = "IXTEREN_SP_LOG_API_SINCRONIZACAO_FINALIZAR_V1";
        /// <summary>
        /// Number of result sets PreencherCatalogo needs: rules, aliases, products, integrations
        /// and configuration, read by index 0 to 4 in that order.
        /// </summary>
        private const int QuantidadeResultSetsCatalogo = 5;

        public DispatcherCatalogoLogApi(TiposAcesso.TipoProduto produto) : base(produto)
        {
        }

        public CatalogoLogApi Consultar(string applicationId, bool incluirObsoletas)
        {
            // The array is positional, so applicationId and incluirObsoletas must stay in the
            // order the procedure declares its parameters.
            object[] parametros = new object[] { applicationId, incluirObsoletas };
            DataSet resultado = AcessoTabelasJD.ObterRegistros(ProcCatalogoConsultar, ref parametros);
            return PreencherCatalogo(resultado);
        }

        public void AlterarNivel(string applicationId, string ruleKey, int nivel, string usuario)
        {
            object[] parametros = new object[] { applicationId, ruleKey, nivel, usuario };
            AcessoTabelasJD.ExecutarRequisicao(ProcConfiguracaoAlterar, ref parametros);
        }

        public void GarantirAplicacao(string applicationId)
        {
            object[] parametros = new object[] { applicationId };
            AcessoTabelasJD.ExecutarRequisicao(ProcAplicacaoGarantir, ref parametros);
        }

        public void SalvarRegra(string applicationId, string ruleKeyAnterior, RegraPublicadaLogApi regra)
        {
            // ruleKeyAnterior travels next to the new regra.RuleKey, so one call carries both the
            // previous and the current key of the rule. All twelve values pass through
            // TratarValoresNulos first, and their array order is the procedure's parameter order.
            object[] parametros = TratarValoresNulos(new object[]
            {
                applicationId,
                ruleKeyAnterior,
                regra.RuleKey,
                regra.ChaveInferida,
                regra.Nome,
                regra.Descricao,
                regra.Parceiro,
                regra.Grupo,
                regra.AssemblyName,
                regra.TipoDeclarante,
                regra.Metodo,
                regra.Origem
            });

            AcessoTabelasJD.ExecutarRequisicao(ProcRegraSalvar, ref parametros);
        }

        /// <summary>
        /// Replaces a rule's relationships in separate procedure calls: one delete, then one insert
        /// per alias, product code and integration code. All three collections must be non-null,
        /// because foreach over null throws. An empty collection just inserts nothing of that kind.
        /// For example, two aliases, one product and no integrations give four calls in total.
        /// </summary>
        public void SubstituirRelacionamentos(
            string applicationId,
            string ruleKey,
            IReadOnlyCollection<string> aliases,
            IReadOnlyCollection<int> produtos,
            IReadOnlyCollection<int> integracoes)
        {
            // The delete must run before any insert, so the given values go into a cleared set
            // instead of being added on top of the old rows.
            object[] excluir = new object[] { applicationId, ruleKey };
            AcessoTabelasJD.ExecutarRequisicao(ProcRelacionamentosExcluir, ref excluir);

            foreach (string alias in aliases)
            {
                object[] parametros = new object[] { applicationId, ruleKey, alias };
                AcessoTabelasJD.ExecutarRequisicao(ProcAliasIncluir, ref parametros);
            }

            foreach (int codProduto in produtos)
            {
                object[] parametros = new object[] { applicationId, ruleKey, codProduto };
                AcessoTabelasJD.ExecutarRequisicao(ProcProdutoIncluir, ref parametros);
            }

            foreach (int codIntegracao in integracoes)
            {
                object[] parametros = new object[] { applicationId, ruleKey, codIntegracao };
                AcessoTabelasJD.ExecutarRequisicao(ProcIntegracaoIncluir, ref parametros);
            }
        }

        public void AlterarStatus(string applicationId, string ruleKey, string status)
        {
            object[] parametros = new object[] { applicationId, ruleKey, status };
            AcessoTabelasJD.ExecutarRequisicao(ProcStatusAlterar, ref parametros);
        }

        public void FinalizarSincronizacao(string applicationId, string versaoCatalogo, string hashCatalogo)
        {
            object[] parametros = TratarValoresNulos(new object[] { applicationId, versaoCatalogo, hashCatalogo });
            AcessoTabelasJD.ExecutarRequisicao(ProcSincronizacaoFinalizar, ref parametros);
        }

        /// <summary>
        /// Turns the five-table DataSet into a CatalogoLogApi. It throws InvalidOperationException
        /// when the DataSet is null or has fewer than five tables. Extra tables are ignored.
        /// </summary>
        internal static CatalogoLogApi PreencherCatalogo(DataSet resultado)
        {
            if (resultado == null || resultado.Tables.Count < QuantidadeResultSetsCatalogo)
            {
                throw new InvalidOperationException("A consulta do catálogo de Log API não retornou os cinco conjuntos de dados esperados.");
            }

            CatalogoLogApi catalogo = new CatalogoLogApi();
            // Compared with OrdinalIgnoreCase, so relationship rows match rules whatever the
            // letter case of their ids. If two rule rows differ only by case, both stay in
            // catalogo.Regras, but the map keeps the later one and relationships attach only to
            // it.
            Dictionary<string, RegraCatalogoLogApi> mapa = new Dictionary<string, RegraCatalogoLogApi>(StringComparer.OrdinalIgnoreCase);

            foreach (DataRow linha in resultado.Tables[0].Rows)
            {
                RegraCatalogoLogApi regra = new RegraCatalogoLogApi
                {
                    ApplicationId = Texto(linha, "APPLICATIONID"),
                    RuleKey = Texto(linha, "RULEKEY"),
                    ChaveInferida = Booleano(linha, "CHAVEINFERIDA"),
                    Nome = Texto(linha, "NOME"),
                    Descricao = Texto(linha, "DESCRICAO"),
                    Parceiro = Texto(linha, "PARCEIRO"),
                    Grupo = Texto(linha, "GRUPO"),
                    AssemblyName = Texto(linha, "ASSEMBLYNAME"),
                    TipoDeclarante = Texto(linha, "TIPODECLARANTE"),
                    Metodo = Texto(linha, "METODO"),
                    Origem = Texto(linha, "ORIGEM"),
                    Status = Texto(linha, "STATUS"),
                    Nivel = Inteiro(linha, "NIVEL"),
                    VersaoConfiguracao = Longo(linha, "VERSAOCONFIGURACAO"),
                    VersaoCatalogo = Texto(linha, "VERSAOCATALOGO"),
                    HashCatalogo = Texto(linha, "HASHCATALOGO")
                };

                catalogo.Regras.Add(regra);
                mapa[ObterIdentidade(regra.ApplicationId, regra.RuleKey)] = regra;
            }

            // Tables 1 to 3 share one shape: APPLICATIONID, RULEKEY and a value column. Each
            // lambda converts that value and appends it to the matching list of the rule.
            PreencherRelacionamentos(resultado.Tables[1], mapa, "ALIAS", (regra, valor) => regra.Aliases.Add(Convert.ToString(valor)));
            PreencherRelacionamentos(resultado.Tables[2], mapa, "CODPRODUTO", (regra, valor) => regra.Produtos.Add(Convert.ToInt32(valor)));
            PreencherRelacionamentos(resultado.Tables[3], mapa, "CODINTEGRACAO", (regra, valor) => regra.Integracoes.Add(Convert.ToInt32(valor)));

            // Only the first configuration row is read. With no rows, VersaoConfiguracao and
            // DataAlteracaoConfiguracao keep whatever a new CatalogoLogApi starts with.
            if (resultado.Tables[4].Rows.Count > 0)
            {
                DataRow configuracao = resultado.Tables[4].Rows[0];
                catalogo.VersaoConfiguracao = Longo(configuracao, "VERSAO");
                catalogo.DataAlteracaoConfiguracao = DataNullable(configuracao, "DTALTERACAO");
            }

            return catalogo;
        }

        /// <summary>
        /// Attaches each row of tabela to its rule through the identity map. A row is skipped
        /// without error when its rule is not in the map or its value column is DBNull, so orphan
        /// rows never fail the load.
        /// </summary>
        private static void PreencherRelacionamentos(
            DataTable tabela,
            IDictionary<string, RegraCatalogoLogApi> regras,
            string colunaValor,
            Action<RegraCatalogoLogApi, object> adicionar)
        {
            foreach (DataRow linha in tabela.Rows)
            {
                string identidade = ObterIdentidade(Texto(linha, "APPLICATIONID"), Texto(linha, "RULEKEY"));
                RegraCatalogoLogApi regra;
                if (regras.TryGetValue(identidade, out regra) && linha[colunaValor] != DBNull.Value)
                {
                    adicionar(regra, linha[colunaValor]);
                }
            }
        }

        /// <summary>
        /// Joins the two keys with the ASCII unit separator, so "ab" plus "c" and "a" plus "bc"
        /// give different identities, unless a key itself contains that character.
        /// </summary>
        private static string ObterIdentidade(string applicationId, string ruleKey)
        {
            return applicationId + "\u001F" + ruleKey;
        }

        /// <summary>
        /// DBNull becomes an empty string here, false in Booleano, 0 in Inteiro and Longo, and null
        /// in DataNullable. For example, a NIVEL of DBNull yields Nivel 0, which looks the same as
        /// a stored 0.
        /// </summary>
        private static string Texto(DataRow linha, string coluna)
        {
            return linha[coluna] == DBNull.Value ? string.Empty : Convert.ToString(linha[coluna]);
        }

        private static bool Booleano(DataRow linha, string coluna)
        {
            return linha[coluna] != DBNull.Value && Convert.ToBoolean(linha[coluna]);
        }

        private static int Inteiro(DataRow linha, string coluna)
        {
            return linha[coluna] == DBNull.Value ? 0 : Convert.ToInt32(linha[coluna]);
        }

        private static long Longo(DataRow linha, string coluna)
        {
            return linha[coluna] == DBNull.Value ? 0 : Convert.ToInt64(linha[coluna]);
        }

        private static DateTime? DataNullable(DataRow linha, string coluna)
        {
            return linha[coluna] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(linha[coluna]);
        }
    }
}
