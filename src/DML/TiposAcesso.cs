/*
 * Maps each access enum member to the code kept for it, and back, by reflection over the member
 * fields. Codigo finds the field named by the member and returns its [DefaultValue]. That value is
 * typed as int for products, user types and profiles, and as a one-letter string for the rest.
 * Valor walks the enum's public static fields and returns the first whose attribute equals the
 * code. Each Converter* pair casts Codigo's boxed result to the code type, or hands the code to
 * Valor, so a code read back must have the same type as the attribute it is compared with.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace IXTEREN.Acesso.DML
{
    /// <summary>
    /// Enums of the access domain. Each member's [DefaultValue] is the code that the DAL sends to
    /// the procedures and reads back from them; the Converter* methods map both ways.
    /// </summary>
    public static class TiposAcesso
    {
        /// <summary>
        /// Codes equal the member numbers 0 to 3, so ConverterTipoProduto gives the same int as a
        /// plain cast.
        /// </summary>
        public enum TipoProduto
        {
            [DefaultValue(0), Description("Acesso")] NaoDefinido = 0,
            [DefaultValue(1), Description("Empréstimo Consignado")] EmprestimoConsignado = 1,
            [DefaultValue(2), Description("Cartão Consignado")] CartaoConsignado = 2,
            [DefaultValue(3), Description("Financiamento de Veículos")] FinanciamentoVeiculos = 3
        }

        /// <summary>Ordered by level: a higher value manages the lower ones.</summary>
        public enum TipoUsuario
        {
            [DefaultValue(0), Description("Não definido")] NaoDefinido = 0,
            [DefaultValue(1), Description("Consulta")] Consulta = 1,
            [DefaultValue(2), Description("Loja")] Loja = 2,
            [DefaultValue(3), Description("Supervisor")] Supervisor = 3,
            [DefaultValue(4), Description("Promotora")] Promotora = 4,
            [DefaultValue(5), Description("Matriz")] Matriz = 5,
            [DefaultValue(6), Description("Master")] Master = 6
        }

        /// <summary>
        /// Todas is member 0, so default(TipoSituacao) is Todas, and so is any status code Valor
        /// does not know (say "X").
        /// </summary>
        public enum TipoSituacao
        {
            [DefaultValue("T"), Description("Todas")] Todas = 0,
            [DefaultValue("S"), Description("Ativo")] Ativo = 1,
            [DefaultValue("N"), Description("Inativo")] Inativo = 2,
            [DefaultValue("B"), Description("Bloqueado")] Bloqueado = 3,
            [DefaultValue("R"), Description("Reativar")] Reativar = 4
        }

        /// <summary>
        /// An unknown letter reads back as NaoDefinido, member 0; NaoDefinido itself is stored as
        /// "N".
        /// </summary>
        public enum TipoAcessoUsuario
        {
            [DefaultValue("N"), Description("Não definido")] NaoDefinido = 0,
            [DefaultValue("I"), Description("Interno")] Interno = 1,
            [DefaultValue("E"), Description("Externo")] Externo = 2
        }

        public enum PerfilUsuario
        {
            [DefaultValue(0), Description("Não definido")] NaoDefinido = 0,
            [DefaultValue(1), Description("Operador")] Operador = 1,
            [DefaultValue(2), Description("Gestor")] Gestor = 2,
            [DefaultValue(3), Description("Administrador")] Administrador = 3
        }

        public enum TipoOrigem
        {
            [DefaultValue("N"), Description("Não definido")] NaoDefinido = 0,
            [DefaultValue("M"), Description("Matriz")] Matriz = 1,
            [DefaultValue("P"), Description("Promotora")] Promotora = 2,
            [DefaultValue("L"), Description("Loja")] Loja = 3
        }

        /// <summary>
        /// Valor is member 0, so an unknown calculation code reads back as Valor rather than
        /// failing.
        /// </summary>
        public enum TipoCalculoAlcada
        {
            [DefaultValue("V"), Description("Valor")] Valor = 0,
            [DefaultValue("P"), Description("Percentual")] Percentual = 1
        }

        /// <summary>
        /// No member has the number 0 and there is no Converter pair for this enum, so
        /// default(RotinaTransacao) is an unnamed 0.
        /// </summary>
        public enum RotinaTransacao
        {
            [DefaultValue(1), Description("Inclusão")] Inclusao = 1,
            [DefaultValue(2), Description("Alteração")] Alteracao = 2,
            [DefaultValue(3), Description("Exclusão")] Exclusao = 3
        }

        /// <summary>
        /// The cast unboxes the attribute's int; it would throw InvalidCastException if that
        /// attribute held another type.
        /// </summary>
        public static int ConverterTipoProduto(TipoProduto valor) => (int)Codigo(valor);
        /// <summary>
        /// The int is boxed and compared with each attribute: 2 gives CartaoConsignado, while 7
        /// finds no match and gives NaoDefinido.
        /// </summary>
        public static TipoProduto ConverterTipoProduto(int codigo) => Valor<TipoProduto>(codigo);
        public static int ConverterTipoUsuario(TipoUsuario valor) => (int)Codigo(valor);
        /// <summary>
        /// The user type code arrives as text and is parsed first: "6" gives Master, a null string
        /// converts to 0 and gives NaoDefinido, and non-numeric text throws FormatException.
        /// </summary>
        public static TipoUsuario ConverterTipoUsuario(string codigo) => Valor<TipoUsuario>(Convert.ToInt32(codigo));
        public static string ConverterTipoSituacao(TipoSituacao valor) => (string)Codigo(valor);
        /// <summary>
        /// Codes compare with string equality, which is case-sensitive: "S" gives Ativo, but "s"
        /// gives Todas.
        /// </summary>
        public static TipoSituacao ConverterTipoSituacao(string codigo) => Valor<TipoSituacao>(codigo);
        public static string ConverterTipoAcessoUsuario(TipoAcessoUsuario valor) => (string)Codigo(valor);
        public static TipoAcessoUsuario ConverterTipoAcessoUsuario(string codigo) => Valor<TipoAcessoUsuario>(codigo);
        public static int ConverterPerfilUsuario(PerfilUsuario valor) => (int)Codigo(valor);
        public static PerfilUsuario ConverterPerfilUsuario(int codigo) => Valor<PerfilUsuario>(codigo);
        public static string ConverterTipoOrigem(TipoOrigem valor) => (string)Codigo(valor);
        public static TipoOrigem ConverterTipoOrigem(string codigo) => Valor<TipoOrigem>(codigo);
        public static string ConverterTipoCalculoAlcada(TipoCalculoAlcada valor) => (string)Codigo(valor);
        public static TipoCalculoAlcada ConverterTipoCalculoAlcada(string codigo) => Valor<TipoCalculoAlcada>(codigo);

        /// <summary>
        /// GetField looks the member up by the name ToString returns. A value with no named member,
        /// such as (TipoProduto)9, prints as "9", finds no field and throws. A member without
        /// [DefaultValue] throws the same way.
        /// </summary>
        private static object Codigo(Enum valor)
        {
            return valor.GetType().GetField(valor.ToString())?.GetCustomAttribute<DefaultValueAttribute>()?.Value
                ?? throw new ArgumentOutOfRangeException(nameof(valor), valor, "Valor sem código.");
        }

        /// <summary>The member whose code is the given one; an unknown code gives the default member.</summary>
        private static T Valor<T>(object codigo) where T : struct, Enum
        {
            // The public static fields of an enum are exactly its members; the instance field that
            // holds the value is left out.
            foreach (var campo in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static))
                if (Equals(campo.GetCustomAttribute<DefaultValueAttribute>()?.Value, codigo))
                    return (T)campo.GetValue(null);
            // default(T) is the member numbered 0, which is NaoDefinido for most of these enums.
            return default;
        }
    }
}
