/*
 * Tests the password policy in PasswordService: full validation with one message per broken rule,
 * the rule list shown to users, random password generation and the quick check. Valida fixes every
 * argument except the candidate password, so each case differs only in the password. The strong
 * policy (12 to 15 characters, an uppercase letter, a digit and a special character) is the
 * default. One test turns the static Funcionalidades flag off for the simple policy and restores
 * it.
 */
using System;
using System.Collections.Generic;
using IXTEREN.Acesso.DML;
using IXTEREN.Acesso.Services;
using IXTEREN.Util.Tipos;
using Xunit;
using static IXTEREN.Acesso.DML.TiposAcesso;

namespace IXTEREN.Acesso.Tests
{
    /// <summary>Funcionalidades switches and NLog's configuration are static: tests that change one run alone.</summary>
    [CollectionDefinition(nameof(Funcionalidades), DisableParallelization = true)]
    public class FuncionalidadesCollection { }

    /// <summary>
    /// Any other test class that reads Funcionalidades must join this collection too. Otherwise it
    /// can run while the flag is off.
    /// </summary>
    [Collection(nameof(Funcionalidades))]
    public class PasswordServiceTests
    {
        /// <summary>
        /// Broken rules come back through erros, one message each.
        /// </summary>
        private static bool Valida(string senha, out List<string> erros) =>
            PasswordService.IsValidPassword(senha.ToSecureString(), "Atual@Senha123".ToSecureString(),
                TipoProduto.EmprestimoConsignado, new ParametrosAcesso(), "MARIA", out erros);

        [Fact]
        public void IsValidPassword_AceitaSenhaForte()
        {
            // 14 characters, with an uppercase letter, a digit and "@", so no rule is broken.
            Assert.True(Valida("Senha@Forte123", out var erros));
            Assert.Empty(erros);
        }

        [Theory]
        [InlineData("Senh@Fort1", "A senha deve ter no mínimo 12 caracteres.")]
        [InlineData("Senha@Forte12345", "A senha deve ter no máximo 15 caracteres.")]
        [InlineData("senha@forte123", "A senha deve conter pelo menos uma letra maiúscula.")]
        [InlineData("Senha@ForteAbc", "A senha deve conter pelo menos um número.")]
        [InlineData("SenhaForte1234", "A senha deve conter pelo menos um caractere especial.")]
        public void IsValidPassword_RecusaCadaRegraComSuaMensagem(string senha, string erro)
        {
            // Each case breaks exactly one rule, so exactly one message is expected. For example,
            // "Senh@Fort1" has 10 characters but has an uppercase letter, a digit and "@", so only
            // the minimum-length rule fails; "Senha@Forte12345" has 16 characters and fails only
            // the maximum.
            Assert.False(Valida(senha, out var erros));
            Assert.Equal(new[] { erro }, erros);
        }

        [Fact]
        public void GetPasswordRules_ListaAsRegrasDaPoliticaForte()
        {
            var regras = new List<string>
            {
                "Ter entre 12 e 15 caracteres.",
                "Conter pelo menos uma letra maiúscula (A-Z).",
                "Conter pelo menos um número (0-9).",
                "Conter pelo menos um caractere especial (ex.: [!@#$%^&*()-_=+[]{};:,.<>?/|_]).",
            };
            // Null parameters give only the four base rules.
            Assert.Equal(regras, PasswordService.GetPasswordRules(null));

            // The history rule is appended last, with the configured count written into the text.
            regras.Add("ser diferente das últimas 3 senhas cadastradas anteriormente.");
            Assert.Equal(regras, PasswordService.GetPasswordRules(new ParametrosAcesso { QuantidadeDeSenhasAnterioresAValidar = 3 }));
        }

        [Fact]
        public void PoliticaSimples_ExigeSoOTamanhoNasRegras()
        {
            // The flag is static, and the finally block restores it even when an assertion fails.
            Funcionalidades.PossuiPoliticaSenhaForte = false;
            try
            {
                // The simple policy lists only the length rule and drops the history rule, even
                // with 3 configured.
                Assert.Equal(new[] { "Ter entre 5 e 15 caracteres." },
                    PasswordService.GetPasswordRules(new ParametrosAcesso { QuantidadeDeSenhasAnterioresAValidar = 3 }));
                // "Ab1@x" (5 characters) passes, while "Ab1@" (4 characters) fails with the single
                // minimum-length message.
                Assert.True(Valida("Ab1@x", out _));
                Assert.False(Valida("Ab1@", out var erros));
                Assert.Equal(new[] { "A senha deve ter no mínimo 5 caracteres." }, erros);
            }
            finally
            {
                Funcionalidades.PossuiPoliticaSenhaForte = true;
            }
        }

        [Theory]
        [InlineData(12)]
        [InlineData(15)]
        [InlineData(null)]
        public void Generate_CriaSenhaQuePassaNasRegras(int? tamanho)
        {
            var senha = PasswordService.Generate(tamanho);

            // A null length produces 12 characters.
            Assert.Equal(tamanho ?? 12, senha.Length);
            // The errors are joined into the assertion message, so a failing generated password
            // shows which rule it broke.
            Assert.True(Valida(senha, out var erros), string.Join(" ", erros));
            Assert.True(PasswordService.IsQuicklyValid(senha));
        }

        [Theory]
        [InlineData(11)]
        [InlineData(16)]
        public void Generate_RecusaTamanhoForaDaPolitica(int tamanho)
        {
            var erro = Assert.Throws<ArgumentException>(() => PasswordService.Generate(tamanho));
            // 11 and 16 fall outside 12 to 15 and throw with this exact message.
            Assert.Equal("Tamanho da senha deve estar entre 12 e 15 caracteres.", erro.Message);
        }

        [Theory]
        [InlineData("Senha@Forte123", true)]
        [InlineData("Senh@Fort1", false)]
        [InlineData("Senha@Forte12345", false)]
        [InlineData("senha@forte123", false)]
        [InlineData("Senha@ForteAbc", false)]
        [InlineData("SenhaForte1234", false)]
        public void IsQuicklyValid_SegueAsMesmasRegras(string senha, bool valida)
        {
            // The inputs are the same ones used for full validation, so the quick check must reach
            // the same verdict on each.
            Assert.Equal(valida, PasswordService.IsQuicklyValid(senha));
        }
    }
}
