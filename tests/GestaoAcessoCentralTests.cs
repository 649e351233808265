/*
 * Drives BoGestaoAcessoCentral end to end against the database. Users are built with the two
 * helpers, saved with SalvarUsuario, then read back through ConsultarUsuario and ListarUsuarios to
 * see how the save normalizes and stores them. Groups and approval levels made with BoGrupoUsuario
 * and BoAlcadaEsteira under TipoProduto.NaoDefinido are expected to show up in the product lists.
 * Every test starts from a fresh login from Dados.NovoLogin and filters on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTEREN.Acesso.BLL;
using IXTEREN.Acesso.DML;
using IXTEREN.Padrao.Exceptions;
using IXTEREN.Util.Tipos;
using Xunit;
using static IXTEREN.Acesso.DML.TiposAcesso;

namespace IXTEREN.Acesso.Tests
{
    public class GestaoAcessoCentralTests
    {
        private readonly BoGestaoAcessoCentral _gestao = new BoGestaoAcessoCentral();

        /// <summary>
        /// The login is padded and lowercased so the asserts can check that saving trims it and
        /// still reads back the value from Dados.NovoLogin. The name is expected back uppercased.
        /// </summary>
        private static UsuarioAcessoCentral NovoUsuario(string login, params UsuarioProdutoAcessoCentral[] produtos) => new UsuarioAcessoCentral
        {
            Login = " " + login.ToLower() + " ", NomeUsuario = "Nome " + login, CPF = "52998224725",
            DataNascimento = new DateTime(1990, 5, 1), Email = "central@teste.com", Produtos = produtos.ToList()
        };

        /// <summary>
        /// Every product built here is an active, internal Gestor profile with AcionaApi set. The
        /// params list becomes CodigosGrupos as given, so duplicates and zeros are passed through
        /// to the save.
        /// </summary>
        private static UsuarioProdutoAcessoCentral Produto(TipoProduto produto, bool principal, TipoUsuario tipo, params int[] grupos) => new UsuarioProdutoAcessoCentral
        {
            TipoProduto = produto, Principal = principal, TipoUsuario = tipo, PerfilUsuario = PerfilUsuario.Gestor,
            TipoAcessoUsuario = TipoAcessoUsuario.Interno, Status = TipoSituacao.Ativo, AcionaApi = true, CodigosGrupos = grupos.ToList()
        };

        [Fact]
        public void SalvarConsultarEListarNaBaseCentral()
        {
            var login = Dados.NovoLogin();
            var grupo = new BoGrupoUsuario(TipoProduto.NaoDefinido).IncluirGrupoUsuario("GC " + login, TipoAcessoUsuario.Interno, false, 0);
            // The two phases are expected back as A, B and an empty third entry when ListarAlcadas
            // is checked below.
            var alcada = new BoAlcadaEsteira(TipoProduto.NaoDefinido).IncluirAlcadaEsteira("GC " + login, TipoCalculoAlcada.Valor, 1000,
                new List<string> { "A", "B" }, TipoAcessoUsuario.Interno, 1);
            // The group list grupo, 0, grupo is read back as just grupo, so the save drops the
            // zero and the duplicate.
            var consig = Produto(TipoProduto.EmprestimoConsignado, true, TipoUsuario.Supervisor, grupo, 0, grupo);
            consig.Origens.Add(new Origem("77", "", TipoOrigem.Promotora));
            // The principal product is passed second but is expected first when read back, and the
            // Produtos[0] lookup below relies on that order.
            var usuario = NovoUsuario(login, Produto(TipoProduto.CartaoConsignado, false, TipoUsuario.Loja), consig);

            // The returned user code is the key for every later ConsultarUsuario call.
            var codigo = _gestao.SalvarUsuario(usuario, Dados.SenhaValida.ToSecureString(), "ADMIN");

            var lido = _gestao.ConsultarUsuario(codigo);
            Assert.Equal((login, "NOME " + login, true), (lido.Login, lido.NomeUsuario, lido.Ativo));
            // The password must be stored, but not as the plain text that was passed in.
            Assert.False(string.IsNullOrEmpty(lido.SenhaCriptografada));
            Assert.NotEqual(Dados.SenhaValida, lido.SenhaCriptografada);
            Assert.Equal(new[] { TipoProduto.EmprestimoConsignado, TipoProduto.CartaoConsignado }, lido.Produtos.Select(p => p.TipoProduto));
            var principal = lido.Produtos[0];
            Assert.Equal((true, TipoUsuario.Supervisor, PerfilUsuario.Gestor, true), (principal.Principal, principal.TipoUsuario, principal.PerfilUsuario, principal.AcionaApi));
            Assert.Equal(new[] { grupo }, principal.CodigosGrupos);
            Assert.Equal(("77", TipoOrigem.Promotora), (principal.Origens.Single().Codigo, principal.Origens.Single().Tipo));
            Assert.Empty(lido.Produtos[1].CodigosGrupos);
            // NaoDefinido and Todas leave only product and login to narrow the list. The listed
            // user carries only the CartaoConsignado entry, the Loja one.
            var listado = Assert.Single(_gestao.ListarUsuarios(TipoProduto.CartaoConsignado, login, "", "", TipoUsuario.NaoDefinido, TipoSituacao.Todas, 0, 10));
            Assert.Equal((codigo, TipoUsuario.Loja), (listado.CodigoUsuario, listado.Produtos.Single().TipoUsuario));
            Assert.Contains(_gestao.ListarGrupos(TipoProduto.EmprestimoConsignado, TipoSituacao.Ativo), g => g.CodigoGrupo == grupo);
            Assert.Equal(new[] { "A", "B", "" }, _gestao.ListarAlcadas(TipoProduto.EmprestimoConsignado).Single(a => a.CodigoAlcada == alcada).Fases);
            // An unknown code gives null rather than an exception.
            Assert.Null(_gestao.ConsultarUsuario(codigo + 100000));
        }

        [Fact]
        public void SalvarUsuarioExistenteTrocaProdutosEMantemSenha()
        {
            var login = Dados.NovoLogin();
            var grupos = new BoGrupoUsuario(TipoProduto.NaoDefinido);
            var grupo = grupos.IncluirGrupoUsuario("GC " + login, TipoAcessoUsuario.Interno, false, 0);
            // The first save makes EmprestimoConsignado principal with the group and leaves
            // FinanciamentoVeiculos without groups.
            var codigo = _gestao.SalvarUsuario(NovoUsuario(login, Produto(TipoProduto.EmprestimoConsignado, true, TipoUsuario.Master, grupo),
                Produto(TipoProduto.FinanciamentoVeiculos, false, TipoUsuario.Loja)), Dados.SenhaValida.ToSecureString(), "ADMIN");
            var senha = _gestao.ConsultarUsuario(codigo).SenhaCriptografada;
            // The update sends no principal product and moves the group from EmprestimoConsignado
            // to FinanciamentoVeiculos.
            var alterado = NovoUsuario(login, Produto(TipoProduto.EmprestimoConsignado, false, TipoUsuario.Consulta),
                Produto(TipoProduto.FinanciamentoVeiculos, false, TipoUsuario.Matriz, grupo));
            alterado.CodigoUsuario = codigo;
            alterado.NomeUsuario = "Outro Nome";

            // A null password on an existing code keeps the stored encrypted password, and the
            // same code comes back.
            Assert.Equal(codigo, _gestao.SalvarUsuario(alterado, null, "ADMIN"));

            var lido = _gestao.ConsultarUsuario(codigo);
            Assert.Equal(("OUTRO NOME", senha), (lido.NomeUsuario, lido.SenhaCriptografada));
            var consig = lido.Produtos.Single(p => p.TipoProduto == TipoProduto.EmprestimoConsignado);
            var veiculos = lido.Produtos.Single(p => p.TipoProduto == TipoProduto.FinanciamentoVeiculos);
            // EmprestimoConsignado is still expected to be principal, even though the update
            // marked no product as principal.
            Assert.Equal((true, TipoUsuario.Consulta), (consig.Principal, consig.TipoUsuario));
            Assert.Empty(consig.CodigosGrupos);
            Assert.False(veiculos.Principal);
            Assert.Equal(new[] { grupo }, veiculos.CodigosGrupos);
            Assert.Empty(_gestao.ListarUsuarios(TipoProduto.CartaoConsignado, login, "", "", TipoUsuario.NaoDefinido, TipoSituacao.Todas, 0, 10));
            // The name filter can match users from other runs, so the page size is large and only
            // this code must appear exactly once.
            Assert.Single(_gestao.ListarUsuarios(TipoProduto.FinanciamentoVeiculos, "", "OUTRO NOME", "", TipoUsuario.Matriz, TipoSituacao.Ativo, 0, 10000),
                u => u.CodigoUsuario == codigo);
        }

        [Theory]
        [InlineData("sem usuario", "Informe os dados do usuário.")]
        [InlineData("login", "O login não pode ser vazio.")]
        [InlineData("nome", "O nome do usuário não pode ser vazio.")]
        [InlineData("cpf", "O CPF não pode ser vazio.")]
        [InlineData("produtos", "Informe ao menos um produto para o usuário.")]
        [InlineData("senha", "Informe a senha inicial.")]
        public void SalvarUsuarioRecusa(string falta, string mensagem)
        {
            var login = Dados.NovoLogin();
            // Only the field named by falta is spoiled. With sem usuario the user is null, and
            // none of the following ifs touch it.
            var usuario = falta == "sem usuario" ? null : NovoUsuario(login, Produto(TipoProduto.EmprestimoConsignado, true, TipoUsuario.Loja));
            if (falta == "login") usuario.Login = " ";
            if (falta == "nome") usuario.NomeUsuario = "";
            if (falta == "cpf") usuario.CPF = null;
            if (falta == "produtos") usuario.Produtos.Clear();
            // A whitespace-only password counts as missing.
            var senha = falta == "senha" ? " ".ToSecureString() : Dados.SenhaValida.ToSecureString();

            Assert.Equal(mensagem, Assert.Throws<MsgWarningException>(() => _gestao.SalvarUsuario(usuario, senha, "ADMIN")).Message);
            // After a refused save no user with this login exists, so each check fails before
            // anything is written.
            Assert.Empty(_gestao.ListarUsuarios(TipoProduto.NaoDefinido, login, "", "", TipoUsuario.NaoDefinido, TipoSituacao.Todas, 0, 10));
        }
    }
}
