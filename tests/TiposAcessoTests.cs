/*
 * Checks the access-type helpers imported from TiposAcesso against fixed tables. Each enum
 * converter must map every member to its stored code and back. Unknown codes fall back to a
 * default, while an enum value with no code throws. The user-type rules are pinned row by row: the
 * group level limit, the super-user test and the list of types each type may manage. Each
 * RotasRotina member is read by reflection so that its numeric value, routine name and route stay
 * tied together.
 */
using System;
using System.Linq;
using System.Reflection;
using IXTEREN.Acesso.DML;
using IXTEREN.Acesso.DML.RotasRotina;
using IXTEREN.Util.Atributos;
using Xunit;
using static IXTEREN.Acesso.DML.TiposAcesso;

namespace IXTEREN.Acesso.Tests
{
    public class TiposAcessoTests
    {
        [Fact]
        public void Converters_LevamCadaValorAoSeuCodigoEDeVolta()
        {
            // Enum.GetValues returns members in ascending value order, so each expected array
            // lists the codes in that order. Each pair of lines then feeds the same codes back to
            // prove that both converter directions agree. For TipoUsuario the forward direction
            // yields ints, but the reverse takes strings "0" to "6".
            Assert.Equal(new[] { 0, 1, 2, 3 }, Enum.GetValues<TipoProduto>().Select(ConverterTipoProduto));
            Assert.Equal(Enum.GetValues<TipoProduto>(), new[] { 0, 1, 2, 3 }.Select(ConverterTipoProduto));
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6 }, Enum.GetValues<TipoUsuario>().Select(ConverterTipoUsuario));
            Assert.Equal(Enum.GetValues<TipoUsuario>(), new[] { "0", "1", "2", "3", "4", "5", "6" }.Select(ConverterTipoUsuario));
            // Situation, access, origin and calculation types are stored as single letters; for
            // example, the lowest TipoSituacao member maps to "T" and "T" maps back to it.
            Assert.Equal(new[] { "T", "S", "N", "B", "R" }, Enum.GetValues<TipoSituacao>().Select(ConverterTipoSituacao));
            Assert.Equal(Enum.GetValues<TipoSituacao>(), new[] { "T", "S", "N", "B", "R" }.Select(ConverterTipoSituacao));
            Assert.Equal(new[] { "N", "I", "E" }, Enum.GetValues<TipoAcessoUsuario>().Select(ConverterTipoAcessoUsuario));
            Assert.Equal(Enum.GetValues<TipoAcessoUsuario>(), new[] { "N", "I", "E" }.Select(ConverterTipoAcessoUsuario));
            Assert.Equal(new[] { 0, 1, 2, 3 }, Enum.GetValues<PerfilUsuario>().Select(ConverterPerfilUsuario));
            Assert.Equal(Enum.GetValues<PerfilUsuario>(), new[] { 0, 1, 2, 3 }.Select(ConverterPerfilUsuario));
            Assert.Equal(new[] { "N", "M", "P", "L" }, Enum.GetValues<TipoOrigem>().Select(ConverterTipoOrigem));
            Assert.Equal(Enum.GetValues<TipoOrigem>(), new[] { "N", "M", "P", "L" }.Select(ConverterTipoOrigem));
            Assert.Equal(new[] { "V", "P" }, Enum.GetValues<TipoCalculoAlcada>().Select(ConverterTipoCalculoAlcada));
            Assert.Equal(Enum.GetValues<TipoCalculoAlcada>(), new[] { "V", "P" }.Select(ConverterTipoCalculoAlcada));
        }

        [Fact]
        public void Converters_CodigoDesconhecidoDaOPadraoEValorSemCodigoLanca()
        {
            // Reading a code is lenient: 99 becomes NaoDefinido and "X" becomes Todas, so an
            // unknown stored code reads as the default member instead of failing.
            Assert.Equal(TipoProduto.NaoDefinido, ConverterTipoProduto(99));
            Assert.Equal(TipoSituacao.Todas, ConverterTipoSituacao("X"));
            // Writing a code is strict: a number cast to TipoSituacao with no matching member
            // throws ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => ConverterTipoSituacao((TipoSituacao)99));
        }

        /// <summary>
        /// A group permits a type only up to its own level: a Supervisor group allows Supervisor
        /// and Loja but not Promotora. A NaoDefinido level sets no limit, so even Master passes.
        /// </summary>
        [Theory]
        [InlineData(null, TipoUsuario.Loja, false)]
        [InlineData(TipoUsuario.NaoDefinido, TipoUsuario.Master, true)]
        [InlineData(TipoUsuario.Supervisor, TipoUsuario.Promotora, false)]
        [InlineData(TipoUsuario.Supervisor, TipoUsuario.Supervisor, true)]
        [InlineData(TipoUsuario.Supervisor, TipoUsuario.Loja, true)]
        public void PermiteNivelUsuario_SoAteONivelDoGrupo(TipoUsuario? nivelGrupo, TipoUsuario tipo, bool permite)
        {
            // A null nivelGrupo produces a null group; the extension call receives the null
            // reference as its first argument and must answer false rather than throw.
            var grupo = nivelGrupo.HasValue ? new GrupoUsuario { NivelAcessoUsuario = nivelGrupo.Value } : null;
            Assert.Equal(permite, grupo.PermiteNivelUsuario(tipo));
        }

        [Fact]
        public void IsSuperUser_SoMatrizEMaster()
        {
            // Where keeps enum value order, so the expected array also fixes Matriz as having a
            // lower value than Master.
            Assert.Equal(new[] { TipoUsuario.Matriz, TipoUsuario.Master },
                Enum.GetValues<TipoUsuario>().Where(t => t.IsSuperUser()));
        }

        /// <summary>
        /// Each row fixes the exact, ordered list of types a type may manage, and Assert.Equal
        /// compares order as well. Only Master includes NaoDefinido, Matriz includes Master, and
        /// Loja manages nothing.
        /// </summary>
        [Theory]
        [InlineData(TipoUsuario.Master, new[] { TipoUsuario.NaoDefinido, TipoUsuario.Master, TipoUsuario.Matriz, TipoUsuario.Promotora, TipoUsuario.Supervisor, TipoUsuario.Loja })]
        [InlineData(TipoUsuario.Matriz, new[] { TipoUsuario.Master, TipoUsuario.Matriz, TipoUsuario.Promotora, TipoUsuario.Supervisor, TipoUsuario.Loja })]
        [InlineData(TipoUsuario.Promotora, new[] { TipoUsuario.Promotora, TipoUsuario.Supervisor, TipoUsuario.Loja })]
        [InlineData(TipoUsuario.Supervisor, new[] { TipoUsuario.Loja })]
        [InlineData(TipoUsuario.Loja, new TipoUsuario[0])]
        public void RetornaTiposAcessoUsuarioLista_PorTipo(TipoUsuario tipo, TipoUsuario[] tipos)
        {
            Assert.Equal(tipos, tipo.RetornaTiposAcessoUsuarioLista());
        }

        [Theory]
        [InlineData(RotasRotina.ParametrosEmail, 0, "PREMAIL", "parametros/email")]
        [InlineData(RotasRotina.CadastroIp, 1, "PRCADASTROIP", "parametros/ips")]
        [InlineData(RotasRotina.ParametrosJson, 2, "PRROTINA", "parametros/rotinas")]
        [InlineData(RotasRotina.ParametrosAcesso, 3, "PRPARAMACE", "ParametrosAcesso/index")]
        public void RotasRotina_LigaRotinaARota(RotasRotina valor, int numero, string rotina, string rota)
        {
            // GetField by member name reaches the static field behind the enum member, which is
            // where RotaRotinaAttribute sits; a member without the attribute yields null here.
            var atributo = typeof(RotasRotina).GetField(valor.ToString()).GetCustomAttribute<RotaRotinaAttribute>();

            Assert.Equal(numero, (int)valor);
            // Comparing as a tuple checks the routine and route together in one assertion.
            Assert.Equal((rotina, rota), (atributo.Rotina, atributo.Rota));
        }
    }
}
