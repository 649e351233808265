/*
 * Validates, describes and generates passwords under a policy that depends on
 * Funcionalidades.PossuiPoliticaSenhaForte. With the flag on, a password needs 12 to 15 characters
 * plus an uppercase letter, a digit and a special character; with it off, only 5 to 15 characters.
 * IsValidPassword collects a message for every failed rule, including reuse of recent passwords
 * looked up through BoUsuario. GetPasswordRules lists the same rules for display. Generate builds
 * random passwords with RandomNumberGenerator, using GetRandomInt for unbiased indexes and Shuffle
 * to mix the characters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using IXTEREN.Acesso.BLL;
using IXTEREN.Acesso.DML;
using static IXTEREN.Acesso.DML.TiposAcesso;
using IXTEREN.Acesso.Interfaces;
using IXTEREN.Util.Helpers;

namespace IXTEREN.Acesso.Services
{
    public static class PasswordService
    {
        /// <summary>
        /// Character pools for Generate; lowercase letters are never required, but they are part of
        /// the general pool.
        /// </summary>
        private static readonly char[] C_UPPER_CASE_CHARS = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();
        private static readonly char[] C_LOWER_CASE_CHARS = "abcdefghijklmnopqrstuvwxyz".ToCharArray();
        private static readonly char[] C_DIGITS = "0123456789".ToCharArray();

        // Restrições usadas na geração de senha aleatória e validação de senha
        private static int C_PASS_MIN_LENGTH
        {
            get
            {
                // The flag is read on every access, whereas C_PASS_REGEX_LENGTH and
                // _strongPassRule take this value once, when the class is initialised.
                return Funcionalidades.PossuiPoliticaSenhaForte ? 12 : 5;
            }
        }
        private const int C_PASS_MAX_LENGTH = 15; // Estabele um max tamanho para casar com a validação no frontend.
        private const string C_PASS_CHAR_UPPERCASE = @"[A-Z]"; // A-Z
        private const string C_PASS_CHAR_DIGIT = @"\d"; // 0-9
        /// <summary>
        /// Besides serving as a regex class, this string is also a raw character source in
        /// Generate, so its brackets and backslashes can appear in generated passwords. Characters
        /// listed more than once, such as the backslash and the underscore, are picked more often.
        /// </summary>
        private const string C_PASS_CHAR_SPECIAL = @"[!@#$%^&*()\-_=+\[\]{};:,.<>?/\\|_]"; // Caracteres especiais aceitos

        // Usadas na validação da senha no frontend. Esses valores devem bater com as RegEx aplicadas na API
        private static readonly string C_PASS_REGEX_LENGTH = $".{{{C_PASS_MIN_LENGTH},{C_PASS_MAX_LENGTH}}}";
        /// <summary>
        /// Each lookahead checks one requirement anywhere in the string without consuming it, so
        /// the final length part still measures the whole password.
        /// </summary>
        private static readonly string C_PASS_REGEX_ONE_UPPERCASE = "(?=.*[A-Z])"; // A-Z
        private static readonly string C_PASS_REGEX_ONE_DIGIT = @"(?=.*\d)"; // 0-9
        private static readonly string C_PASS_REGEX_ONE_SPECIAL = @"(?=.*[!@#$%^&*()\-_=+\[\]{};:,.<>?/\\|_])"; // Uma lista de caracteres especiais
        // combine regex to validate
        private static readonly Regex _strongPassRule = new Regex($"^{C_PASS_REGEX_ONE_UPPERCASE}{C_PASS_REGEX_ONE_DIGIT}{C_PASS_REGEX_ONE_SPECIAL}{C_PASS_REGEX_LENGTH}$", RegexOptions.Compiled);

        /// <summary>
        /// Every rule is checked rather than stopping at the first failure, so errors may hold
        /// several messages, and the result is true only when errors is empty. The length checks
        /// always apply; the character checks apply only under the strong policy.
        /// </summary>
        public static bool IsValidPassword(SecureString password, SecureString senhaAtual, TipoProduto tipoProduto, IParametrosAcesso parametrosAcesso, string loginUsuario, out List<string> errors)
        {
            errors = new List<string>();

            // Valida com base em regexp
            if (password.Length < C_PASS_MIN_LENGTH)
                errors.Add($"A senha deve ter no mínimo {C_PASS_MIN_LENGTH} caracteres.");
            if (password.Length > C_PASS_MAX_LENGTH)
                errors.Add($"A senha deve ter no máximo {C_PASS_MAX_LENGTH} caracteres.");
            if (Funcionalidades.PossuiPoliticaSenhaForte && !Regex.IsMatch(password.ToPlainString(), C_PASS_CHAR_UPPERCASE))
                errors.Add("A senha deve conter pelo menos uma letra maiúscula.");
            if (Funcionalidades.PossuiPoliticaSenhaForte && !Regex.IsMatch(password.ToPlainString(), C_PASS_CHAR_DIGIT))
                errors.Add("A senha deve conter pelo menos um número.");
            if (Funcionalidades.PossuiPoliticaSenhaForte && !Regex.IsMatch(password.ToPlainString(), C_PASS_CHAR_SPECIAL))
                errors.Add("A senha deve conter pelo menos um caractere especial.");

            // The message can read .Value directly because the helper returns true only after
            // confirming that the count is present.
            if (ViolaPoliticaDeSenhaHistorica(tipoProduto, parametrosAcesso, loginUsuario, senhaAtual, password))
                errors.Add($"A nova senha não pode ser igual às últimas {parametrosAcesso.QuantidadeDeSenhasAnterioresAValidar.Value} que você utilizou.");

            return !errors.Any();
        }

        static bool ViolaPoliticaDeSenhaHistorica(TipoProduto tipoProduto, IParametrosAcesso parametrosAcesso, string loginUsuario, SecureString senhaAtual, SecureString novaSenha)
        {
            // With no parameters or no configured count, the history is not checked at all.
            if (parametrosAcesso == null || !parametrosAcesso.QuantidadeDeSenhasAnterioresAValidar.HasValue)
                return false;

            var boUsuario = new BoUsuario(tipoProduto);
            var senhasDoUsuarioPorOrdemDeCadastro = boUsuario.ConsultarUsuarioHistorico(loginUsuario);

            if (senhasDoUsuarioPorOrdemDeCadastro == null || senhasDoUsuarioPorOrdemDeCadastro.Count == 0)
                return false;

            // Orders newest first, drops blank entries and the current password, removes
            // duplicates, then keeps the configured count. For example, with a count of 3 and a
            // newest-first history A, B, A, C, D where A is current, the kept set is B, C, D.
            var requeridasAnteriores = senhasDoUsuarioPorOrdemDeCadastro
                .OrderByDescending(h => h.DataRegistro)
                .Select(h => h.Senha)
                .Where(s => !String.IsNullOrWhiteSpace(s) && !String.Equals(s, senhaAtual.ToPlainString()))
                .Distinct()
                .Take(parametrosAcesso.QuantidadeDeSenhasAnterioresAValidar.Value)
                .ToList();

            // Exact, case-sensitive comparison of the new password's plain text against the stored
            // entries.
            return requeridasAnteriores.Contains(novaSenha.ToPlainString());
        }

        /// <summary>
        /// Retorna uma lista com todas regras que a senha deve passar. Essas regras podem ser configuradas via parâmetros do banco.
        /// </summary>
        /// <param name="parametrosAcesso"></param>
        /// <returns></returns>
        public static List<string> GetPasswordRules(IParametrosAcesso parametrosAcesso)
        {
            // The length rule is always listed; the other rules only under the strong policy, in
            // the same order as the checks in IsValidPassword.
            List<string> rules = new List<string> {
                $"Ter entre {C_PASS_MIN_LENGTH} e {C_PASS_MAX_LENGTH} caracteres."
            };

            if (!Funcionalidades.PossuiPoliticaSenhaForte)
                return rules;

            // These constants are never empty, so under the strong policy all three character
            // rules are always added.
            if (!String.IsNullOrEmpty(C_PASS_CHAR_UPPERCASE))
                rules.Add("Conter pelo menos uma letra maiúscula (A-Z).");
            if (!String.IsNullOrEmpty(C_PASS_CHAR_DIGIT))
                rules.Add("Conter pelo menos um número (0-9).");
            // Every backslash is stripped for display, so \- shows as - and \[ as [, while the
            // outer brackets of the class remain.
            if (!String.IsNullOrEmpty(C_PASS_CHAR_SPECIAL))
                rules.Add($"Conter pelo menos um caractere especial (ex.: {Regex.Replace(C_PASS_CHAR_SPECIAL, @"\\", "")}).");
            // A null parametrosAcesso only leaves out the history rule.
            if (parametrosAcesso != null)
            {
                if (parametrosAcesso.QuantidadeDeSenhasAnterioresAValidar.HasValue)
                    rules.Add($"ser diferente das últimas {parametrosAcesso.QuantidadeDeSenhasAnterioresAValidar.Value} senhas cadastradas anteriormente.");
            }

            return rules;
        }

        /// <summary>
        /// Gera uma senha aleatória a partir dos caracteres definidos na classe. O tamanho máximo de caracteres é 15.
        /// </summary>
        /// <param name="length">Tamanho da senha, deve estar entre o tamanho mínimo da política e 15; sem ele, o tamanho mínimo da política</param>
        /// <returns></returns>
        public static string Generate(int? length = null)
        {
            // Without a length, the policy minimum is used: 12 under the strong policy, 5
            // otherwise.
            length ??= C_PASS_MIN_LENGTH;
            // The range follows the current policy; for example, Generate(8) throws when the
            // strong policy is on.
            if (length < C_PASS_MIN_LENGTH || length > C_PASS_MAX_LENGTH)
            {
                throw new ArgumentException($"Tamanho da senha deve estar entre {C_PASS_MIN_LENGTH} e {C_PASS_MAX_LENGTH} caracteres.");
            }

            var characters = C_UPPER_CASE_CHARS
                .Concat(C_LOWER_CASE_CHARS)
                .Concat(C_DIGITS)
                .Concat(C_PASS_CHAR_SPECIAL)
                .ToArray();

            // Garante 1 caractere de cada tipo e distribui o restante aleatoriamente
            List<char> password = new List<char>
            {
                GetRandomChar(C_UPPER_CASE_CHARS),
                GetRandomChar(C_DIGITS),
                GetRandomChar(C_PASS_CHAR_SPECIAL.ToCharArray())
            };

            // The three required characters fill the first positions, so at length 5 only two
            // characters come from the full pool.
            while (password.Count < length)
            {
                password.Add(GetRandomChar(characters));
            }

            // Shuffling stops the required uppercase letter, digit and special character from
            // always sitting at the start.
            Shuffle(password); // Aplica um shuffle para misturar os caracteres

            return new string(password.ToArray());
        }

        /// <summary>
        /// Valida se a senha tem as especificações exigidas
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        public static bool IsQuicklyValid(string password)
        {
            // This always applies the strong rule, whatever the current flag, with length bounds
            // fixed at class initialisation; a null password makes Regex throw.
            return _strongPassRule.IsMatch(password);
        }

        /// <summary>
        /// Gera um caractere aleatório do array especificado usando RandomNumberGenerator
        /// </summary>
        private static char GetRandomChar(char[] chars)
        {
            // chars must not be empty; GetRandomInt throws for a length of zero.
            int randomIndex = GetRandomInt(chars.Length);
            return chars[randomIndex];
        }

        /// <summary>
        /// Gera um inteiro aleatório entre 0 e max-1 usando RandomNumberGenerator
        /// </summary>
        private static int GetRandomInt(int max)
        {
            if (max <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(max), "Max deve ser maior que 0.");
            }

            // A new generator is created and disposed on every call.
            using (var rng = RandomNumberGenerator.Create())
            {
                byte[] randomBytes = new byte[4];
                int result;
                // Masking with int.MaxValue clears the sign bit, and draws at or above the largest
                // multiple of max are retried so that result % max is uniform. For max = 10 the
                // cutoff is 10 * 214748364 = 2147483640, so the eight values from 2147483640 up
                // are redrawn.
                do
                {
                    rng.GetBytes(randomBytes);
                    result = BitConverter.ToInt32(randomBytes, 0) & int.MaxValue;
                }
                while (result >= max * (int.MaxValue / max)); // Garante uniformidade

                return result % max;
            }
        }

        /// <summary>
        /// Embaralha uma lista de maneira segura usando RandomNumberGenerator
        /// </summary>
        private static void Shuffle<T>(IList<T> list)
        {
            // Fisher–Yates: each position from the end swaps with a random index from 0 to i
            // inclusive, giving every ordering the same chance.
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = GetRandomInt(i + 1);
                var value = list[j];
                list[j] = list[i];
                list[i] = value;
            }
        }

    }
}
