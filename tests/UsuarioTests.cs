using System;
using System.Linq;
using IXTEREN.Acesso.BLL;
using IXTEREN.Acesso.DML;
using IXTEREN.Padrao.Exceptions;
using IXTEREN.Util.Tipos;
using Xunit;
using static IXTEREN.Acesso.DML.TiposAcesso;

namespace IXTEREN.Acesso.Tests
{
    public class UsuarioTests
    {
        private const TipoProduto Produto = TipoProduto.EmprestimoConsignado;
        private readonly BoUsuario _bo = new BoUsuario(Produto);

        [Fact]
        public void IncluirEConsultarUsuario()
        {
            var login = Dados.NovoLogin();
            var cpf = Dados.NovoCpf();
            var email = login.ToLower() + "@teste.com";
            var codigo = Dados.IncluirUsuario(Produto, login, cpf, email: email);

            var usuario = _bo.ConsultarUsuario_Login(login);

            Assert.True(codigo > 0);
            Assert.Equal(codigo, usuario.CodigoUsuario);
            Assert.Equal(Dados.SenhaValida, usuario.Senha);
            Assert.Equal(login, _bo.ConsultarUsuario_Codigo(codigo).Login);
            Assert.Equal(codigo, _bo.ConsultarUsuario_CodExt("EXT" + login).CodigoUsuario);
            Assert.Equal(codigo, _bo.ConsultarUsuario_CPF(cpf).Single().CodigoUsuario);
            Assert.Equal(codigo, _bo.ConsultarUsuariosEmail(email).Single().CodigoUsuario);
            Assert.True(_bo.ConsultarUsuarioIdentity(login));
            Assert.False(_bo.ConsultarUsuarioIdentity(Dados.NovoLogin()));
            Assert.Null(_bo.ConsultarUsuario_Login(Dados.NovoLogin()));
        }

        [Fact]
        public void ListaPaginadaEQuantidade()
        {
            var nome = Dados.NovoLogin();
            var logins = Enumerable.Range(0, 3).Select(i => nome + i).ToArray();
            foreach (var login in logins)
                Dados.IncluirUsuario(Produto, login);

            var pagina1 = _bo.ConsultarUsuario_ListaPaginada(null, null, nome, null, TipoUsuario.NaoDefinido, 0, "T", 0, 2);
            var pagina2 = _bo.ConsultarUsuario_ListaPaginada(null, null, nome, null, TipoUsuario.NaoDefinido, 0, "T", 2, 2);

            Assert.Equal(logins.Take(2), pagina1.Select(u => u.Login));
            Assert.Equal(logins[2], pagina2.Single().Login);
            Assert.Equal(3, _bo.ConsultarUsuario_QtdListaPaginada(null, null, nome, null, TipoUsuario.NaoDefinido, 0, "T"));
            Assert.Equal(0, _bo.ConsultarUsuario_QtdListaPaginada(null, null, nome, null, TipoUsuario.NaoDefinido, 0, "N"));
            Assert.Equal(logins[1], _bo.ConsultarUsuario_ListaPaginadaCartao("EXT" + logins[1], 0, null, null, nome, null, TipoUsuario.NaoDefinido, 0, "T", 0, 10).Single().Login);
            Assert.Equal(1, _bo.ConsultarUsuario_QtdListaPaginadaCartao("EXT" + logins[1], 0, null, null, nome, null, TipoUsuario.NaoDefinido, 0, "T"));
        }

        [Fact]
        public void ListaECsvDoLoginTrazemSoUsuariosDaMesmaOrigem()
        {
            var codigo = Dados.NovoCodigo();
            var origem = Dados.IncluirOrigem(Produto, TipoOrigem.Promotora, codigo, "PROMOTORA " + codigo);
            var outra = Dados.IncluirOrigem(Produto, TipoOrigem.Promotora, codigo + 1, "PROMOTORA " + (codigo + 1));
            string a = Dados.NovoLogin(), b = Dados.NovoLogin(), c = Dados.NovoLogin();
            Dados.IncluirUsuario(Produto, a, origens: origem);
            Dados.IncluirUsuario(Produto, b, origens: origem);
            Dados.IncluirUsuario(Produto, c, origens: outra);

            var lista = _bo.ConsultarListaUsuarios(a).Select(u => u.Login).ToList();
            var csv = _bo.GetDataSetToCSV(a).Tables[0].Rows.Cast<System.Data.DataRow>().Select(r => (string)r["USLOGIN"]).ToList();

            Assert.Equal(new[] { a, b }.OrderBy(l => l), lista);
            Assert.Equal(lista, csv);
            Assert.Equal("PROMOTORA " + codigo, _bo.ConsultarUsuario_ListaPaginada(a, null, null, null, TipoUsuario.NaoDefinido, 0, "T", 0, 10)[0].DescrOrigem);
        }

        [Fact]
        public void UsuariosAtivosDaMesmaPessoa()
        {
            var cpf = Dados.NovoCpf();
            var loja = Dados.NovoCpf();
            string a = Dados.NovoLogin(), b = Dados.NovoLogin();
            Dados.IncluirUsuario(Produto, a, cpf);
            Dados.IncluirUsuario(Produto, Dados.NovoLogin(), loja, TipoUsuario.Loja);
            Dados.IncluirUsuario(Produto, Dados.NovoLogin(), loja, TipoUsuario.Loja);

            Assert.Single(_bo.ConsultarUsuariosAtivosDaMesmaPessoa(new Usuario { CPF = cpf, TipoUsuario = TipoUsuario.Master }));
            Assert.Equal(2, _bo.ConsultarUsuariosAtivosDaMesmaPessoa(new Usuario { CPF = loja, TipoUsuario = TipoUsuario.Loja }).Count);
            Dados.IncluirUsuario(Produto, b, cpf);
            Assert.Throws<MsgErroException>(() => _bo.ConsultarUsuariosAtivosDaMesmaPessoa(new Usuario { CPF = cpf, TipoUsuario = TipoUsuario.Master }));
            _bo.AlterarStatus(b, TipoSituacao.Inativo, "127.0.0.1");
            Assert.Single(_bo.ConsultarUsuariosAtivosDaMesmaPessoa(new Usuario { CPF = cpf, TipoUsuario = TipoUsuario.Master }));
        }

        [Fact]
        public void IncluirComGruposOrigensEAlcada()
        {
            var grupos = new BoGrupoUsuario(Produto);
            var comAuditoria = grupos.IncluirGrupoUsuario(Dados.NovoLogin(), TipoAcessoUsuario.Interno, true, 0);
            var semAuditoria = grupos.IncluirGrupoUsuario(Dados.NovoLogin(), TipoAcessoUsuario.Interno, false, 0);
            var alcada = new BoAlcadaEsteira(Produto).IncluirAlcadaEsteira("ALCADA", TipoCalculoAlcada.Valor, 1000, new() { "A" }, TipoAcessoUsuario.Interno, 1);
            var codigoOrigem = Dados.NovoCodigo();
            var origens = Dados.IncluirOrigem(Produto, TipoOrigem.Loja, codigoOrigem, "LOJA");
            var login = Dados.NovoLogin();

            var codigo = Dados.IncluirUsuario(Produto, login, grupos: new GruposUsuario { grupos.ConsultarGrupoUsuario(comAuditoria), grupos.ConsultarGrupoUsuario(semAuditoria) },
                origens: origens, codigoAlcada: alcada);

            var usuario = _bo.ConsultarUsuario_Codigo(codigo);
            Assert.Equal(new[] { comAuditoria, semAuditoria }, usuario.GruposUsuario.Select(g => g.CodigoGrupo));
            Assert.True(usuario.Auditoria);
            Assert.Equal(codigoOrigem.ToString("D6"), usuario.Origens.Single().Codigo);
            Assert.Equal("ALCADA", usuario.AlcadaUsuario.NomeAlcada);
            Assert.Equal("ALCADA", _bo.ConsultarUsuario_Login(login).AlcadaUsuario.NomeAlcada);
        }

        [Theory]
        [InlineData("", "Nome")]
        [InlineData("LOGIN", " ")]
        public void IncluirRecusaLoginOuNomeVazio(string login, string nome)
        {
            Assert.Throws<MsgWarningException>(() => _bo.IncluirUsuario(login, Dados.SenhaValida.ToSecureString(), nome, Dados.NovoCpf(),
                DateTime.Today, TipoUsuario.Master, PerfilUsuario.Operador, new GruposUsuario(), TipoAcessoUsuario.Interno, "a@b.com", 0,
                false, false, "", false, "ADMIN", new OrigemUsuario(), false));
        }

        [Fact]
        public void AlterarUsuario()
        {
            var login = Dados.NovoLogin();
            var grupo = new BoGrupoUsuario(Produto).IncluirGrupoUsuario(Dados.NovoLogin(), TipoAcessoUsuario.Interno, false, 0);
            var codigo = Dados.IncluirUsuario(Produto, login, origens: Dados.IncluirOrigem(Produto, TipoOrigem.Loja, Dados.NovoCodigo(), "LOJA"), autenticaMFA: true);
            var novaOrigem = Dados.NovoCodigo();

            _bo.AlterarUsuario(codigo, login, null, "Novo Nome", new DateTime(1980, 1, 2), TipoUsuario.Supervisor, PerfilUsuario.Gestor,
                new GruposUsuario { new GrupoUsuario { CodigoGrupo = grupo } }, TipoAcessoUsuario.Externo, "novo@teste.com", 0, true, false,
                "NOVOEXT" + login, true, "ADMIN", Dados.IncluirOrigem(Produto, TipoOrigem.Promotora, novaOrigem, "PROMOTORA"), true, "10.0.0.1");

            var usuario = _bo.ConsultarUsuario_Codigo(codigo);
            Assert.Equal("NOVO NOME", usuario.NomeUsuario);
            Assert.Equal(Dados.SenhaValida, usuario.Senha);
            Assert.Equal((TipoUsuario.Supervisor, PerfilUsuario.Gestor, TipoAcessoUsuario.Externo), (usuario.TipoUsuario, usuario.PerfilUsuario, usuario.TipoAcessoUsuario));
            Assert.Equal(("novo@teste.com", "NOVOEXT" + login, "ADMIN"), (usuario.Email, usuario.CodigoExterno, usuario.DadosCadastro.UsuarioAlteracao));
            Assert.True(usuario.ConsultaNaoPerturbeManual && usuario.VisualizacaoPropria && usuario.BloqueiaIPAcesso);
            Assert.False(usuario.AutenticaMFA);
            Assert.Equal(grupo, usuario.GruposUsuario.Single().CodigoGrupo);
            Assert.Equal((novaOrigem.ToString("D6"), TipoOrigem.Promotora), (usuario.Origens.Single().Codigo, usuario.Origens.Single().Tipo));
        }

        [Fact]
        public void AlterarSenhaRevogaSessoes()
        {
            var login = Dados.NovoLogin();
            Dados.IncluirUsuario(Produto, login);
            var sessoes = new BoSessaoAcesso(Produto);
            var sessao = sessoes.AbrirOuSubstituirSessao(login, false, "127.0.0.1", "teste", "WEB");

            _bo.AlterarSenha(login, "Outra@Senha456".ToSecureString(), "127.0.0.1");

            var usuario = _bo.ConsultarUsuario_Login(login);
            Assert.Equal("Outra@Senha456", usuario.Senha);
            Assert.NotNull(usuario.UltimaAlteracaoSenha);
            Assert.False(sessoes.ValidarSessao(login, sessao.SessaoId, sessao.VersaoSessao, false));
        }

        [Theory]
        [InlineData(Dados.SenhaValida)]
        [InlineData("fraca")]
        [InlineData("Senha@Muito@Longa@123456")]
        public void AlterarSenhaRecusaSenhaIgualOuFora(string senha)
        {
            var login = Dados.NovoLogin();
            Dados.IncluirUsuario(Produto, login);

            Assert.Throws<MsgWarningException>(() => _bo.AlterarSenha(login, senha.ToSecureString(), "127.0.0.1"));
            Assert.Equal(Dados.SenhaValida, _bo.ConsultarUsuario_Login(login).Senha);
        }

        [Fact]
        public void AlterarStatusInativoRevogaSessoes()
        {
            var login = Dados.NovoLogin();
            Dados.IncluirUsuario(Produto, login);
            var sessoes = new BoSessaoAcesso(Produto);
            var sessao = sessoes.AbrirOuSubstituirSessao(login, false, "127.0.0.1", "teste", "WEB");

            _bo.AlterarStatus(login, TipoSituacao.Ativo, "127.0.0.1");
            Assert.True(sessoes.ValidarSessao(login, sessao.SessaoId, sessao.VersaoSessao, false));
            _bo.AlterarStatus(login, TipoSituacao.Bloqueado, "127.0.0.1");

            var usuario = _bo.ConsultarUsuario_Login(login);
            Assert.Equal(TipoSituacao.Bloqueado, usuario.Status);
            Assert.False(usuario.Ativo);
            Assert.False(sessoes.ValidarSessao(login, sessao.SessaoId, sessao.VersaoSessao, false));
        }

        [Fact]
        public void AlteracoesPontuaisDoUsuario()
        {
            var login = Dados.NovoLogin();
            var codigo = Dados.IncluirUsuario(Produto, login);
            var acesso = new DateTime(2024, 3, 4, 5, 6, 7);

            _bo.AlterarAutenticaMFA(codigo, true, "ADMIN", "127.0.0.1");
            _bo.AlterarUsuarioCodExt(login, "COD" + login, "127.0.0.1");
            _bo.AlterarAcionaApi(login, true, "127.0.0.1");
            var token = _bo.GerarTokenUsuario(login, "127.0.0.1");
            _bo.AceiteTermoResponsabilidade(login, "127.0.0.1");
            _bo.AtualizarUltimoAcesso(login, acesso);
            _bo.Gravar2FAUsuario(codigo, "SEGREDO2FA");

            var usuario = _bo.ConsultarUsuario_Login(login);
            Assert.True(usuario.AutenticaMFA && usuario.AcionaApi);
            Assert.Equal(("COD" + login, token, "SEGREDO2FA", acesso), (usuario.CodigoExterno, usuario.TokenUsuario, usuario.MFASecretKey, usuario.UltimoAcesso));
            Assert.Equal(DateTime.Today, usuario.DataTermoResponsabilidade.Date);
            Assert.False(string.IsNullOrEmpty(token));
            _bo.AlterarTokenUsuario(login, null, "127.0.0.1");
            Assert.Equal(string.Empty, _bo.ConsultarUsuario_Login(login).TokenUsuario);
            Assert.Throws<MsgWarningException>(() => _bo.AlterarAutenticaMFA(0, true, "ADMIN", "127.0.0.1"));
        }

        [Theory]
        [InlineData(true, true)]
        [InlineData(false, false)]
        public void ValidarOrigemAtiva(bool ativa, bool esperado)
        {
            var login = Dados.NovoLogin();
            Dados.IncluirUsuario(Produto, login, origens: Dados.IncluirOrigem(Produto, TipoOrigem.Loja, Dados.NovoCodigo(), "LOJA", ativa));

            Assert.Equal(esperado, _bo.ValidarOrigemAtiva(login));
        }

        [Fact]
        public void HistoricoDoUsuario()
        {
            var login = Dados.NovoLogin();
            Dados.IncluirUsuario(Produto, login);
            _bo.AlterarStatus(login, TipoSituacao.Inativo, "10.0.0.9");

            var historico = _bo.ConsultarUsuarioHistorico(login);

            Assert.Equal(2, historico.Count);
            Assert.Equal(TipoSituacao.Inativo, historico[0].Status);
            Assert.Equal(TipoSituacao.Ativo, historico[1].Status);
            Assert.True(historico[0].DataRegistro >= historico[1].DataRegistro);
            Assert.Empty(_bo.ConsultarUsuarioHistorico(Dados.NovoLogin()));
        }

        [Fact]
        public void ObservacoesDoUsuario()
        {
            var codigo = Dados.IncluirUsuario(Produto, Dados.NovoLogin());

            _bo.InserirUsuarioObservacao(codigo, "primeira", TipoSituacao.Ativo, "ADMIN");
            _bo.InserirUsuarioObservacao(new UsuarioObservacao { CodigoUsuario = codigo, Observacao = "segunda", SituacaoUsuario = TipoSituacao.Bloqueado, UsuarioCadastroObservacao = "ADMIN" });
            _bo.AlterarUsuarioObservacao(codigo, 1, "alterada", TipoSituacao.Inativo, "OUTRO");

            var todas = _bo.ConsultarUsuarioObservacao(codigo);
            Assert.Equal(new[] { "alterada", "segunda" }, todas.Select(o => o.Observacao));
            Assert.Equal(new[] { TipoSituacao.Inativo, TipoSituacao.Bloqueado }, todas.Select(o => o.SituacaoUsuario));
            Assert.Equal("segunda", _bo.ConsultarUsuarioObservacao(codigo, 2).Single().Observacao);
            _bo.ExcluirUsuarioObservacao(codigo, 1);
            Assert.Equal(2, _bo.ConsultarUsuarioObservacao(codigo).Single().NumeroSequencial);
        }
    }
}
