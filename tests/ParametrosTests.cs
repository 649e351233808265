/*
 * Tests three parameter business objects against the database: e-mail sender settings, per-routine
 * parameters and JSON documents stored by name. Each test class holds one static business object
 * bound to a product. The tests write through that object and read back through it, and one test
 * also queries the stored row directly. The routine and JSON tests build random names so that
 * their rows never meet rows from other runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTEREN.Acesso.BLL;
using IXTEREN.Acesso.DML;
using IXTEREN.Util.DML;
using Xunit;
using static IXTEREN.Acesso.DML.TiposAcesso;

namespace IXTEREN.Acesso.Tests
{
    public class ParametrosEmailTests
    {
        /// <summary>
        /// Bound to TipoProduto.FinanciamentoVeiculos, so both e-mail tests read and write that
        /// product's settings row.
        /// </summary>
        private static readonly BoParametrosEmail Email = new BoParametrosEmail(TipoProduto.FinanciamentoVeiculos);

        private static DML.ParametrosEmail Parametros(int codigo, string nome, string senha) => new DML.ParametrosEmail
        {
            CodigoEmpregador = codigo, NomeRemetente = nome, EmailRemetente = nome + "@exemplo.com", SenhaEmail = senha,
            ServidorSmtp = "smtp.exemplo.com", UsuarioSmtp = "smtp-" + nome, PortaSmtp = 587, TipoSeguranca = 1
        };

        [Fact]
        public void SalvarIncluiNaPrimeiraVezEAlteraDepois()
        {
            // Salvar returns an empty string on success. The first call inserts the row and the
            // second, with employer code 8, updates it.
            Assert.Equal(string.Empty, Email.Salvar(Parametros(7, "acesso", "Primeira#1")));
            Assert.Equal(string.Empty, Email.Salvar(Parametros(8, "portal", "Segunda#2")));

            var lido = Email.Consultar();
            // The employer code is expected to stay 7 although the second save sent 8. Every other
            // field takes the second save's values, and the password comes back in plain text.
            Assert.Equal((7, "portal", "portal@exemplo.com", "Segunda#2", "smtp.exemplo.com", "smtp-portal", 587, 1),
                (lido.CodigoEmpregador, lido.NomeRemetente, lido.EmailRemetente, lido.SenhaEmail, lido.ServidorSmtp, lido.UsuarioSmtp, lido.PortaSmtp, lido.TipoSeguranca));
            // Passing false leaves the password out of the result.
            Assert.Null(Email.Consultar(false).SenhaEmail);
            // Reads the PESENHA column directly. It must be non-empty and differ from the plain
            // text, so the stored form is not the text that Consultar returns.
            var guardada = Convert.ToString(Banco.Executar("BPOACEVEIC", "SELECT PESENHA FROM PARAMETROS_EMAIL WHERE PECODEMPR = @p0", 7));
            Assert.NotEqual("Segunda#2", guardada);
            Assert.NotEmpty(guardada);
        }

        [Fact]
        public void SalvarDevolveOErroEmVezDeLancar()
        {
            // A 300-character sender name makes the save fail. Salvar reports this as a non-empty
            // message rather than an exception.
            Assert.NotEmpty(Email.Salvar(Parametros(7, new string('x', 300), "Senha#1")));
        }
    }

    public class ParametrosRotinaTests
    {
        private static readonly BoParametrosRotina Rotina = new BoParametrosRotina(TipoProduto.CartaoConsignado);

        [Fact]
        public void ParametrosRotinaIncluiAtualizaELista()
        {
            var nome = "R" + Guid.NewGuid().ToString("N").Substring(0, 12);
            // The upper bound is exclusive, so seq is at most int.MaxValue - 2 and seq + 1 cannot
            // overflow.
            var seq = Random.Shared.Next(100000, int.MaxValue - 1);
            Rotina.IncluirParametrosRotina(new List<IXTEREN.Util.DML.ParametrosRotina>
            {
                new() { NomeRotina = nome, Sequencial = seq, NomeParametro = "LIMITE", DescricaoParametro = "Limite diário", SistemaParametro = TiposSistema.Cartao },
                new() { NomeRotina = nome, Sequencial = seq + 1, NomeParametro = "PRAZO", DescricaoParametro = "Prazo", SistemaParametro = TiposSistema.Fgts }
            });
            // A null list is accepted and adds nothing.
            Rotina.IncluirParametrosRotina(null);

            // Newly included parameters start with an empty Conteudo, not null.
            Assert.All(Rotina.ListarParametrosRotina(nome), p => Assert.Equal(string.Empty, p.Conteudo));
            // Content is matched to each parameter by its name within the routine.
            Rotina.AtualizarParametroRotina(nome, new Dictionary<string, string> { ["LIMITE"] = "1000", ["PRAZO"] = "30" });

            // Rows come back in sequence order, and Sistema is rendered by its enum name.
            Assert.Equal(new[] { $"{nome}|{seq}|LIMITE|Limite diário|1000|Cartao", $"{nome}|{seq + 1}|PRAZO|Prazo|30|Fgts" },
                Rotina.ConsultarParametrosRotina(nome).Select(p => $"{p.NomeRotina}|{p.NumeroSequencial}|{p.NomeParametro}|{p.DescricaoParametro}|{p.Conteudo}|{p.Sistema}"));
            // Filtering by sequence number alone returns only the parameter at seq + 1.
            Assert.Equal(new[] { "PRAZO" }, Rotina.ListarParametrosRotinaSeq(seq + 1).Select(p => p.NomeParametro));
            // An unknown routine gives an empty list, not null.
            Assert.Empty(Rotina.ListarParametrosRotina(nome + "X"));
        }
    }

    public class ParametrosJsonTests
    {
        private static readonly BoParametrosJson Json = new BoParametrosJson(TipoProduto.CartaoConsignado);

        /// <summary>
        /// Maximo is an int, but the stored JSON holds it as the string "20". Reading into this
        /// type therefore relies on converting a number from a string.
        /// </summary>
        private class Limites
        {
            public int Maximo { get; set; }
            public string Moeda { get; set; }
        }

        [Fact]
        public void ParametroJsonAtualizaEConsulta()
        {
            var nome = "J" + Guid.NewGuid().ToString("N").Substring(0, 12);

            Json.AtualizarParametroJson(nome, "{\"Maximo\":\"10\",\"Moeda\":\"BRL\"}");
            // The second update replaces the whole document. An empty Moeda is read back as "",
            // not null.
            Json.AtualizarParametroJson(nome, "{\"Maximo\":\"20\",\"Moeda\":\"\"}");
            var limites = Json.ConsultarParametroJson<Limites>(nome);

            Assert.Equal((20, ""), (limites.Maximo, limites.Moeda));
            // The same stored text can also be read as a string dictionary with the values
            // unchanged.
            Assert.Equal(new Dictionary<string, string> { ["Maximo"] = "20", ["Moeda"] = "" }, Json.ConsultarParametroJson<Dictionary<string, string>>(nome));
            // A name that was never stored gives null.
            Assert.Null(Json.ConsultarParametroJson<Limites>(nome + "X"));
        }

        [Theory]
        [InlineData("")]
        [InlineData("{nao e json")]
        public void AtualizarParametroJsonRecusaJsonInvalido(string json)
        {
            var nome = "J" + Guid.NewGuid().ToString("N").Substring(0, 12);

            Assert.Throws<ArgumentException>(() => Json.AtualizarParametroJson(nome, json));
            Assert.Null(Json.ConsultarParametroJson<Dictionary<string, string>>(nome));
        }
    }
}
