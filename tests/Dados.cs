using System;
using IXTEREN.Acesso.BLL;
using IXTEREN.Acesso.DML;
using IXTEREN.Util.Tipos;
using static IXTEREN.Acesso.DML.TiposAcesso;

namespace IXTEREN.Acesso.Tests
{
    /// <summary>
    /// Test data made through the business objects; every login is new, so no test depends on
    /// another's order.
    /// </summary>
    internal static class Dados
    {
        public const string SenhaValida = "Senha@Forte123";

        public static string NovoLogin() => "T" + Guid.NewGuid().ToString("N").Substring(0, 12).ToUpper();

        /// <summary>A number no other test uses (origin codes, CPFs).</summary>
        public static int NovoCodigo() => Random.Shared.Next(100000, 999999);

        public static string NovoCpf() => Random.Shared.NextInt64(10000000000, 99999999999).ToString();

        public static int IncluirUsuario(TipoProduto produto, string login, string cpf = "52998224725",
            TipoUsuario tipo = TipoUsuario.Master, GruposUsuario grupos = null, OrigemUsuario origens = null,
            string email = "usuario@teste.com", bool autenticaMFA = false, int codigoAlcada = 0)
        {
            return new BoUsuario(produto).IncluirUsuario(login, SenhaValida.ToSecureString(), "Usuario " + login, cpf,
                new DateTime(1990, 5, 1), tipo, PerfilUsuario.Operador, grupos ?? new GruposUsuario(), TipoAcessoUsuario.Interno,
                email, codigoAlcada, false, false, "EXT" + login, false, "ADMIN", origens ?? new OrigemUsuario(), false, autenticaMFA);
        }
    }
}
