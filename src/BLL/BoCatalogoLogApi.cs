/*
 * Validates requests against a per-application catalog of Log API rules and applies them through a
 * dispatcher that performs every read and write. Consultar only reads. AlterarNivel checks the
 * inputs, then reads the catalog and changes a rule's level only when the rule exists, is active
 * and has a different level. Sincronizar first normalizes a published rule list: it trims values,
 * enforces limits, removes duplicates, sorts, and rejects ambiguous keys and aliases. It then
 * pairs each published rule with at most one stored rule by key or alias, saves the ones that
 * differ, marks unpaired active rules obsolete, and finalizes with the catalog version and hash
 * when the result reports a change. Invalid input raises MsgWarningException, and a null
 * publication raises ArgumentNullException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTEREN.Acesso.DAL;
using IXTEREN.Acesso.DML;
using static IXTEREN.Acesso.DML.TiposAcesso;
using IXTEREN.Clientes;
using IXTEREN.Padrao.Exceptions;

namespace IXTEREN.Acesso.BLL
{
    public class BoCatalogoLogApi
    {
        /// <summary>
        /// Limits are checked after trimming, and a longer value is rejected, never truncated. The
        /// rule key limit also applies to every alias, through NormalizarChave.
        /// </summary>
        private const int TamanhoMaximoApplicationId = 100;
        private const int TamanhoMaximoRuleKey = 200;
        private const int TamanhoMaximoUsuario = 100;
        private const int TamanhoMaximoNome = 200;
        private const int TamanhoMaximoDescricao = 1000;
        private const int TamanhoMaximoParceiro = 100;
        private const int TamanhoMaximoGrupo = 100;
        private const int TamanhoMaximoAssembly = 200;
        private const int TamanhoMaximoTipoDeclarante = 500;
        private const int TamanhoMaximoMetodo = 200;
        private const int TamanhoMaximoVersaoCatalogo = 100;
        private const int TamanhoMaximoHashCatalogo = 128;

        /// <summary>
        /// Every catalog read and write in this class goes through this dispatcher.
        /// </summary>
        private readonly IDispatcherCatalogoLogApi _dispatcher;

        /// <summary>
        /// Builds the default dispatcher for the given product.
        /// </summary>
        public BoCatalogoLogApi(TipoProduto produto)
            : this(new DispatcherCatalogoLogApi(produto))
        {
        }

        /// <summary>
        /// Accepts any dispatcher implementation, and a null one is refused at construction.
        /// </summary>
        internal BoCatalogoLogApi(IDispatcherCatalogoLogApi dispatcher)
        {
            _dispatcher = dispatcher
                ?? throw new ArgumentNullException(nameof(dispatcher));
        }

        /// <summary>
        /// The application id is optional here. Null stays null, and a blank value becomes an empty
        /// string before it reaches the dispatcher.
        /// </summary>
        public CatalogoLogApi Consultar(
            string applicationId = null,
            bool incluirObsoletas = false)
        {
            string idAplicacaoNormalizado = NormalizarApplicationId(applicationId, false);

            return _dispatcher.Consultar(idAplicacaoNormalizado, incluirObsoletas);
        }

        /// <summary>
        /// Altera o nível de uma regra já existente no catálogo de Log API.
        /// </summary>
        /// <param name="applicationId">
        /// Identificador da aplicação.
        /// </param>
        /// <param name="ruleKey">Chave atual da regra.</param>
        /// <param name="nivel">Novo nível, entre zero e seis.</param>
        /// <param name="usuario">Usuário responsável pela alteração.</param>
        public void AlterarNivel(
            string applicationId,
            string ruleKey,
            int nivel,
            string usuario)
        {
            // Checks run in this order, and the first failure throws before any catalog read.
            string idAplicacaoNormalizado = NormalizarApplicationId(applicationId, true);
            string ruleKeyNormalizada = ruleKey?.Trim();
            string usuarioNormalizado = usuario?.Trim();

            if (string.IsNullOrWhiteSpace(ruleKeyNormalizada))
                throw new MsgWarningException("Informe a chave da regra de Log API.");

            if (ruleKeyNormalizada.Length > TamanhoMaximoRuleKey)
                throw new MsgWarningException(
                    "A chave da regra deve possuir no máximo " +
                    $"{TamanhoMaximoRuleKey} caracteres.");

            // Both bounds are inclusive, so 0 and 6 are accepted and 7 or -1 are rejected.
            if (nivel < 0 || nivel > 6)
                throw new MsgWarningException(
                    "O nível de Log API deve estar entre 0 e 6.");

            if (string.IsNullOrWhiteSpace(usuarioNormalizado))
                throw new MsgWarningException(
                    "Informe o usuário responsável pela alteração.");

            if (usuarioNormalizado.Length > TamanhoMaximoUsuario)
                throw new MsgWarningException(
                    "O usuário responsável deve possuir no máximo " +
                    $"{TamanhoMaximoUsuario} caracteres.");

            // Obsolete rules are included so that an obsolete key is reported as obsolete rather
            // than as missing.
            CatalogoLogApi catalogoAtual =
                _dispatcher.Consultar(idAplicacaoNormalizado, true);

            // Only the current key is compared, ignoring case, and aliases are not consulted. A
            // null Regras list leads to the "does not exist" message.
            RegraCatalogoLogApi regraAtual = catalogoAtual.Regras?.FirstOrDefault(
                item => string.Equals(
                    item.RuleKey,
                    ruleKeyNormalizada,
                    StringComparison.OrdinalIgnoreCase));

            if (regraAtual == null)
                throw new MsgWarningException(
                    "A regra de Log API informada não existe.");

            // Any status other than "A" is treated as obsolete. Sincronizar writes "O" for rules
            // it retires.
            if (!string.Equals(
                regraAtual.Status,
                "A",
                StringComparison.OrdinalIgnoreCase))
                throw new MsgWarningException(
                    "A regra de Log API informada está obsoleta.");

            // An unchanged level causes no write at all.
            if (regraAtual.Nivel == nivel)
                return;

            _dispatcher.AlterarNivel(
                idAplicacaoNormalizado,
                ruleKeyNormalizada,
                nivel,
                usuarioNormalizado);
        }

        /// <summary>
        /// Reconciles the stored rules of one application with a full publication and returns
        /// counters describing what was included, reactivated, updated, kept or made obsolete.
        /// </summary>
        public ResultadoSincronizacaoCatalogoLogApi Sincronizar(
            PublicacaoCatalogoLogApi publicacao)
        {
            PublicacaoCatalogoLogApi publicacaoNormalizada =
                NormalizarPublicacao(publicacao);

            // Reads obsolete rules too, so they can be paired and reactivated, and keeps only rows
            // whose ApplicationId equals the normalized id ignoring case.
            List<RegraCatalogoLogApi> regrasAtuais =
                _dispatcher.Consultar(publicacaoNormalizada.ApplicationId, true)
                    .Regras
                    .Where(regra => string.Equals(
                        regra.ApplicationId,
                        publicacaoNormalizada.ApplicationId,
                        StringComparison.OrdinalIgnoreCase))
                    .ToList();

            // The version and hash comparison uses the stored rows as read, before any write in
            // this method.
            var resultado = new ResultadoSincronizacaoCatalogoLogApi
            {
                MetadadosAplicacaoAtualizados =
                    MetadadosAplicacaoMudaram(
                        regrasAtuais,
                        publicacaoNormalizada)
            };

            // Holds stored rules already paired, so that no stored rule is claimed by two
            // published rules.
            var regrasUtilizadas = new HashSet<RegraCatalogoLogApi>();

            // Called before any rule is saved or any status is changed.
            _dispatcher.GarantirAplicacao(publicacaoNormalizada.ApplicationId);

            // Published rules arrive sorted by key, which makes the pairing order, and so which
            // rule claims a contested stored rule, repeatable.
            foreach (RegraPublicadaLogApi regraPublicada in publicacaoNormalizada.Regras)
            {
                RegraCatalogoLogApi regraAtual =
                    EncontrarRegraAtual(regraPublicada, regrasAtuais, regrasUtilizadas);

                bool novaRegra = regraAtual == null;
                // A paired stored rule that is not active is reactivated by being saved again.
                bool reativacao = regraAtual != null &&
                    !string.Equals(regraAtual.Status, "A", StringComparison.OrdinalIgnoreCase);
                // A pair found through an alias has a different key and counts as a rename. For
                // example, stored "pedido-novo" paired with published "pedido-criar" that lists
                // "pedido-novo" as an alias.
                bool renomeada = regraAtual != null &&
                    !string.Equals(regraAtual.RuleKey, regraPublicada.RuleKey, StringComparison.OrdinalIgnoreCase);

                // When the pairing came from the stored rule's own aliases, the old key may be
                // absent from the published aliases. It is added so the old key keeps resolving.
                // The list is re-sorted to keep the order normalization produced. Only the
                // normalized copy is changed.
                if (renomeada && !regraPublicada.Aliases.Contains(
                    regraAtual.RuleKey,
                    StringComparer.OrdinalIgnoreCase))
                {
                    regraPublicada.Aliases.Add(regraAtual.RuleKey);
                    regraPublicada.Aliases.Sort(StringComparer.OrdinalIgnoreCase);
                }

                // DeclaracaoMudou covers field, alias, product and integration differences. The
                // key itself is handled by the rename flag.
                if (novaRegra || reativacao || renomeada || DeclaracaoMudou(regraAtual, regraPublicada))
                {
                    // Passes the stored key, which is null for a new rule, together with the
                    // published rule that carries the current key.
                    _dispatcher.SalvarRegra(
                        publicacaoNormalizada.ApplicationId,
                        regraAtual?.RuleKey,
                        regraPublicada);

                    // Aliases, products and integrations are replaced as a whole under the current
                    // key, including any old key added above.
                    _dispatcher.SubstituirRelacionamentos(
                        publicacaoNormalizada.ApplicationId,
                        regraPublicada.RuleKey,
                        regraPublicada.Aliases,
                        regraPublicada.Produtos,
                        regraPublicada.Integracoes);

                    // Each saved rule lands in exactly one counter. A rule that is both renamed
                    // and reactivated counts as reactivated.
                    if (novaRegra)
                        resultado.Incluidas++;
                    else if (reativacao)
                        resultado.Reativadas++;
                    else
                        resultado.Atualizadas++;
                }
                else
                {
                    resultado.Mantidas++;
                }

                // Marked after processing, so the obsolescence pass below skips it.
                if (regraAtual != null)
                    regrasUtilizadas.Add(regraAtual);
            }

            // Active stored rules that no published rule claimed become "O". Rules already
            // obsolete are neither rewritten nor counted.
            foreach (RegraCatalogoLogApi regraObsoleta in regrasAtuais.Where(
                regra => !regrasUtilizadas.Contains(regra) &&
                    string.Equals(regra.Status, "A", StringComparison.OrdinalIgnoreCase)))
            {
                _dispatcher.AlterarStatus(
                    publicacaoNormalizada.ApplicationId,
                    regraObsoleta.RuleKey,
                    "O");

                resultado.Obsoletas++;
            }

            // Version and hash are recorded only when the result reports a change. An unchanged
            // publication leaves them untouched.
            if (resultado.Alterado)
            {
                _dispatcher.FinalizarSincronizacao(
                    publicacaoNormalizada.ApplicationId,
                    publicacaoNormalizada.VersaoCatalogo,
                    publicacaoNormalizada.HashCatalogo);
            }

            return resultado;
        }

        /// <summary>
        /// Trims the id and applies the length limit. When the id is not required, null passes
        /// through as null and blanks become empty. For example, 101 characters after trimming
        /// throws.
        /// </summary>
        private static string NormalizarApplicationId(
            string applicationId,
            bool obrigatorio)
        {
            string valorNormalizado = applicationId?.Trim();

            if (obrigatorio && string.IsNullOrWhiteSpace(valorNormalizado))
                throw new MsgWarningException(
                    "Informe o identificador da aplicação.");

            if (valorNormalizado?.Length > TamanhoMaximoApplicationId)
                throw new MsgWarningException(
                    "O identificador da aplicação deve possuir no máximo " +
                    $"{TamanhoMaximoApplicationId} caracteres.");

            return valorNormalizado;
        }

        private static PublicacaoCatalogoLogApi NormalizarPublicacao(
            PublicacaoCatalogoLogApi publicacao)
        {
            // A missing publication is a programming error, while an empty rule list is reported
            // to the user as a warning.
            if (publicacao == null)
                throw new ArgumentNullException(nameof(publicacao));

            string applicationId = NormalizarApplicationId(publicacao.ApplicationId, true);
            // Version and hash may be empty. Only their length is enforced, after trimming.
            string versaoCatalogo = NormalizarTexto(
                publicacao.VersaoCatalogo,
                TamanhoMaximoVersaoCatalogo,
                "versão do catálogo");
            string hashCatalogo = NormalizarTexto(
                publicacao.HashCatalogo,
                TamanhoMaximoHashCatalogo,
                "hash do catálogo");

            if (publicacao.Regras == null || publicacao.Regras.Count == 0)
                throw new MsgWarningException(
                    "Informe ao menos uma regra para sincronizar o catálogo de Log API.");

            // Each rule is normalized into a new object, and the first invalid rule throws. The
            // result is sorted by key ignoring case.
            List<RegraPublicadaLogApi> regrasNormalizadas = publicacao.Regras
                .Select(NormalizarRegra)
                .OrderBy(regra => regra.RuleKey, StringComparer.OrdinalIgnoreCase)
                .ToList();

            // Duplicates are detected ignoring case, so "Regra" and "regra" collide, and the first
            // colliding key is reported.
            string ruleKeyDuplicada = regrasNormalizadas
                .GroupBy(regra => regra.RuleKey, StringComparer.OrdinalIgnoreCase)
                .Where(grupo => grupo.Count() > 1)
                .Select(grupo => grupo.Key)
                .FirstOrDefault();

            if (ruleKeyDuplicada != null)
                throw new MsgWarningException(
                    $"A regra '{ruleKeyDuplicada}' foi publicada mais de uma vez.");

            // Runs after the duplicate-key check, so it only has to catch aliases that clash
            // across rules.
            ValidarIdentidadesAmbiguas(regrasNormalizadas);

            // Returns a new publication. The caller's object and its rules are left as they were.
            return new PublicacaoCatalogoLogApi
            {
                ApplicationId = applicationId,
                VersaoCatalogo = versaoCatalogo,
                HashCatalogo = hashCatalogo,
                Regras = regrasNormalizadas
            };
        }

        /// <summary>
        /// Builds a normalized copy of one rule. Text fields are trimmed with null turned into
        /// empty, and limits are applied per field.
        /// </summary>
        private static RegraPublicadaLogApi NormalizarRegra(RegraPublicadaLogApi regra)
        {
            if (regra == null)
                throw new MsgWarningException("O catálogo de Log API contém uma regra nula.");

            string ruleKey = NormalizarChave(regra.RuleKey, "chave da regra");

            // A null alias list becomes empty. Each alias is validated like a key, then duplicates
            // are removed ignoring case and the list is sorted.
            List<string> aliases = (regra.Aliases ?? new List<string>())
                .Select(@alias => NormalizarChave(@alias, "alias da regra"))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(@alias => @alias, StringComparer.OrdinalIgnoreCase)
                .ToList();

            // A rule cannot list its own key as an alias, compared ignoring case.
            if (aliases.Contains(ruleKey, StringComparer.OrdinalIgnoreCase))
                throw new MsgWarningException(
                    $"A chave atual '{ruleKey}' não pode ser repetida como alias.");

            // Only 0 and 1 are accepted as the origin.
            if (regra.Origem < 0 || regra.Origem > 1)
                throw new MsgWarningException(
                    $"A origem da regra '{ruleKey}' deve ser 0 ou 1.");

            // Product codes reject zero, while integration codes allow zero if it is a defined
            // enum value.
            return new RegraPublicadaLogApi
            {
                RuleKey = ruleKey,
                ChaveInferida = regra.ChaveInferida,
                Nome = NormalizarTexto(regra.Nome, TamanhoMaximoNome, "nome da regra"),
                Descricao = NormalizarTexto(
                    regra.Descricao,
                    TamanhoMaximoDescricao,
                    "descrição da regra"),
                Parceiro = NormalizarTexto(
                    regra.Parceiro,
                    TamanhoMaximoParceiro,
                    "parceiro da regra"),
                Grupo = NormalizarTexto(
                    regra.Grupo,
                    TamanhoMaximoGrupo,
                    "grupo da regra"),
                AssemblyName = NormalizarTexto(
                    regra.AssemblyName,
                    TamanhoMaximoAssembly,
                    "assembly da regra"),
                TipoDeclarante = NormalizarTexto(
                    regra.TipoDeclarante,
                    TamanhoMaximoTipoDeclarante,
                    "tipo declarante da regra"),
                Metodo = NormalizarTexto(
                    regra.Metodo,
                    TamanhoMaximoMetodo,
                    "método da regra"),
                Origem = regra.Origem,
                Aliases = aliases,
                Produtos = NormalizarCodigos<ProdutoIXTEREN>(
                    regra.Produtos,
                    ruleKey,
                    "produto",
                    true),
                Integracoes = NormalizarCodigos<IntegracaoAPI>(
                    regra.Integracoes,
                    ruleKey,
                    "integração",
                    false)
            };
        }

        /// <summary>
        /// Maps every key and alias, ignoring case, to the rule key that owns it. For example,
        /// rules "a" and "b" both listing alias "c" throw an error naming "a" and "b".
        /// </summary>
        private static void ValidarIdentidadesAmbiguas(
            IReadOnlyCollection<RegraPublicadaLogApi> regras)
        {
            var proprietarios = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            foreach (RegraPublicadaLogApi regra in regras)
            {
                ValidarProprietarioIdentidade(
                    proprietarios,
                    regra.RuleKey,
                    regra.RuleKey);

                foreach (string aliasRegra in regra.Aliases)
                    ValidarProprietarioIdentidade(
                        proprietarios,
                        aliasRegra,
                        regra.RuleKey);
            }
        }

        private static void ValidarProprietarioIdentidade(
            IDictionary<string, string> proprietarios,
            string identidade,
            string ruleKey)
        {
            // Seeing the same identity again for the same owning rule is accepted silently.
            if (proprietarios.TryGetValue(identidade, out string proprietario))
            {
                if (string.Equals(proprietario, ruleKey, StringComparison.OrdinalIgnoreCase))
                    return;

                throw new MsgWarningException(
                    $"A identidade '{identidade}' está associada às regras '{proprietario}' e '{ruleKey}'.");
            }

            proprietarios[identidade] = ruleKey;
        }

        /// <summary>
        /// Pairs a published rule with an unclaimed stored rule when the keys match, either side's
        /// key appears in the other's aliases, or their alias lists share an entry, all ignoring
        /// case. Returns null when nothing pairs, and throws when more than one stored rule does.
        /// </summary>
        private static RegraCatalogoLogApi EncontrarRegraAtual(
            RegraPublicadaLogApi publicada,
            IEnumerable<RegraCatalogoLogApi> atuais,
            ISet<RegraCatalogoLogApi> utilizadas)
        {
            List<RegraCatalogoLogApi> correspondentes = atuais
                .Where(atual => !utilizadas.Contains(atual))
                .Where(atual => string.Equals(
                        atual.RuleKey,
                        publicada.RuleKey,
                        StringComparison.OrdinalIgnoreCase) ||
                    publicada.Aliases.Contains(
                        atual.RuleKey,
                        StringComparer.OrdinalIgnoreCase) ||
                    atual.Aliases.Contains(
                        publicada.RuleKey,
                        StringComparer.OrdinalIgnoreCase) ||
                    atual.Aliases.Intersect(
                        publicada.Aliases,
                        StringComparer.OrdinalIgnoreCase)
                        .Any())
                .ToList();

            if (correspondentes.Count > 1)
                throw new MsgWarningException(
                    $"A regra '{publicada.RuleKey}' corresponde a mais de uma " +
                    "regra existente por seus aliases.");

            return correspondentes.SingleOrDefault();
        }

        /// <summary>
        /// Text fields are compared with exact case, with null equal to empty. Alias and code lists
        /// are compared without regard to order. A null stored rule always counts as changed.
        /// </summary>
        private static bool DeclaracaoMudou(
            RegraCatalogoLogApi atual,
            RegraPublicadaLogApi publicada)
        {
            if (atual == null)
                return true;

            return atual.ChaveInferida != publicada.ChaveInferida ||
                !TextoIgual(atual.Nome, publicada.Nome) ||
                !TextoIgual(atual.Descricao, publicada.Descricao) ||
                !TextoIgual(atual.Parceiro, publicada.Parceiro) ||
                !TextoIgual(atual.Grupo, publicada.Grupo) ||
                !TextoIgual(atual.AssemblyName, publicada.AssemblyName) ||
                !TextoIgual(atual.TipoDeclarante, publicada.TipoDeclarante) ||
                !TextoIgual(atual.Metodo, publicada.Metodo) ||
                !TextoIgual(atual.Origem, publicada.Origem.ToString()) ||
                !ListasIguais(atual.Aliases, publicada.Aliases) ||
                !ListasIguais(atual.Produtos, publicada.Produtos) ||
                !ListasIguais(atual.Integracoes, publicada.Integracoes);
        }

        /// <summary>
        /// Version and hash are read from the first stored rule only. No stored rules means the
        /// metadata counts as changed.
        /// </summary>
        private static bool MetadadosAplicacaoMudaram(
            IReadOnlyCollection<RegraCatalogoLogApi> regrasAtuais,
            PublicacaoCatalogoLogApi publicacao)
        {
            RegraCatalogoLogApi metadados = regrasAtuais.FirstOrDefault();
            return metadados == null
                || !TextoIgual(
                    metadados.VersaoCatalogo,
                    publicacao.VersaoCatalogo)
                || !TextoIgual(
                    metadados.HashCatalogo,
                    publicacao.HashCatalogo);
        }

        /// <summary>
        /// Keys and aliases share the rule key length limit, must not be empty, and may contain no
        /// whitespace or control character anywhere. For example, "pedido criar" is rejected.
        /// </summary>
        private static string NormalizarChave(string valor, string campo)
        {
            string normalizado = NormalizarTexto(
                valor,
                TamanhoMaximoRuleKey,
                campo);

            if (string.IsNullOrWhiteSpace(normalizado))
                throw new MsgWarningException(
                    $"Informe a {campo} de Log API.");

            if (normalizado.Any(caractere =>
                char.IsWhiteSpace(caractere) || char.IsControl(caractere)))
                throw new MsgWarningException(
                    $"A {campo} '{normalizado}' contém espaços ou caracteres de controle.");

            return normalizado;
        }

        /// <summary>
        /// Null becomes empty and surrounding whitespace is removed before the length check, so a
        /// value with long padding can still pass.
        /// </summary>
        private static string NormalizarTexto(string valor, int tamanhoMaximo, string campo)
        {
            string normalizado = valor?.Trim() ?? string.Empty;

            if (normalizado.Length > tamanhoMaximo)
                throw new MsgWarningException(
                    $"O campo {campo} deve possuir no máximo " +
                    $"{tamanhoMaximo} caracteres.");

            return normalizado;
        }

        /// <summary>
        /// A null code list becomes empty. Codes are made distinct, sorted ascending, and each must
        /// be a defined value of TEnum. Zero is also refused when rejeitarZero is set.
        /// </summary>
        private static List<int> NormalizarCodigos<TEnum>(
            IEnumerable<int> codigos,
            string ruleKey,
            string tipo,
            bool rejeitarZero)
            where TEnum : struct
        {
            List<int> normalizados = (codigos ?? Enumerable.Empty<int>())
                .Distinct()
                .OrderBy(codigo => codigo)
                .ToList();

            foreach (int codigo in normalizados)
            {
                if ((rejeitarZero && codigo == 0) || !Enum.IsDefined(typeof(TEnum), codigo))
                    throw new MsgWarningException(
                        $"O código de {tipo} '{codigo}' da regra '{ruleKey}' é inválido.");
            }

            return normalizados;
        }

        /// <summary>
        /// Uses case-sensitive ordinal comparison and treats null and empty as equal.
        /// </summary>
        private static bool TextoIgual(string primeiro, string segundo)
        {
            return string.Equals(
                primeiro ?? string.Empty,
                segundo ?? string.Empty,
                StringComparison.Ordinal);
        }

        /// <summary>
        /// Both lists are sorted and compared ignoring case. Duplicates count, so ["a","a"] differs
        /// from ["a"].
        /// </summary>
        private static bool ListasIguais(
            IEnumerable<string> primeira,
            IEnumerable<string> segunda)
        {
            return (primeira ?? Enumerable.Empty<string>())
                .OrderBy(valor => valor, StringComparer.OrdinalIgnoreCase)
                .SequenceEqual(
                    (segunda ?? Enumerable.Empty<string>())
                        .OrderBy(valor => valor, StringComparer.OrdinalIgnoreCase),
                    StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Compares the lists as sorted sequences, so order is ignored but repeated codes still
        /// matter.
        /// </summary>
        private static bool ListasIguais(
            IEnumerable<int> primeira,
            IEnumerable<int> segunda)
        {
            return (primeira ?? Enumerable.Empty<int>())
                .OrderBy(valor => valor)
                .SequenceEqual((segunda ?? Enumerable.Empty<int>()).OrderBy(valor => valor));
        }
    }
}
