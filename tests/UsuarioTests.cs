/*
 * Drives BoUsuario directly against the EmprestimoConsignado store, covering inclusion, every
 * lookup, paged lists and counts, and several active users sharing one CPF. It also covers full
 * and single-field changes, password and status changes with their effect on open sessions, origin
 * validation, and history and notes. Data is seeded through Dados with fresh logins, CPFs and
 * codes so that tests can share one store. One test writes the origin register with raw SQL
 * through Banco. Refused input surfaces as MsgWarningException; the several-active-users case
 * surfaces as MsgErroException.
 */
using System;
using System.Data;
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
        /// <summary>
        /// xUnit builds a new class instance for every test, so each test gets its own BoUsuario.
        /// </summary>
        private readonly BoUsuario _bo = new BoUsuario(Produto);

        // Each lookup finds the user it was made for.
        [Fact]
        public void IncluirEConsultarUsuario()
        {
            var login = Dados.NovoLogin();
            var cpf = Dados.NovoCpf();
            var email = login.ToLower() + "@teste.com";
            // The external-code lookup uses "EXT" plus the login, the value Dados gives the users
            // it creates.
            var codigo = Dados.IncluirUsuario(Produto, login, cpf, email: email);

            Assert.True(codigo > 0);
            Assert.Equal(Dados.SenhaValida, _bo.ConsultarUsuario_Login(login).Senha);
            Assert.Equal(login, _bo.ConsultarUsuario_Codigo(codigo).Login);
            Assert.Equal(codigo, _bo.ConsultarUsuario_CodExt("EXT" + login).CodigoUsuario);
            // The CPF and e-mail lookups return lists; Assert.Single shows that the fresh values
            // match exactly one user.
            Assert.Equal(codigo, Assert.Single(_bo.ConsultarUsuario_CPF(cpf)).CodigoUsuario);
            Assert.Equal(codigo, Assert.Single(_bo.ConsultarUsuariosEmail(email)).CodigoUsuario);
            // ConsultarUsuarioIdentity only reports whether a login exists, answering false for an
            // unknown one, whereas ConsultarUsuario_Login returns null for it.
            Assert.True(_bo.ConsultarUsuarioIdentity(login));
            Assert.False(_bo.ConsultarUsuarioIdentity(Dados.NovoLogin()));
            Assert.Null(_bo.ConsultarUsuario_Login(Dados.NovoLogin()));
            Assert.Contains(_bo.ConsultarListaUsuarios("ADMIN"), u => u.CodigoUsuario == codigo);
            // GetDataSetToCSV exposes the raw column names, so the login is read from USLOGIN.
            Assert.Contains(_bo.GetDataSetToCSV("ADMIN").Tables[0].Rows.Cast<DataRow>(), r => Convert.ToString(r["USLOGIN"]) == login);
        }

        // Paging, count and filters of both forms; the logged-in login does not limit what is seen.
        [Fact]
        public void ListaPaginadaEQuantidade()
        {
            var cpf = Dados.NovoCpf();
            // The logins are sorted so that their indexes match the order in which the paged list
            // returns them.
            var logins = new[] { Dados.NovoLogin(), Dados.NovoLogin(), Dados.NovoLogin() }.OrderBy(l => l).ToArray();
            var origem = Dados.NovoCodigo();
            var comOrigem = new OrigemUsuario();
            comOrigem.Origens.Add(new Origem(origem.ToString(), "", TipoOrigem.Promotora));
            foreach (var l in logins)
                Dados.IncluirUsuario(Produto, l, cpf, origens: l == logins[0] ? comOrigem : null);
            // logins[2] becomes inactive, so the active-status filter "S" counts two of the three.
            _bo.AlterarStatus(logins[2], TipoSituacao.Inativo, "127.0.0.1");
            var outraOrigem = new OrigemUsuario();
            outraOrigem.Origens.Add(new Origem((origem + 1).ToString(), "", TipoOrigem.Promotora));
            var logado = Dados.NovoLogin();
            // The logged-in user is tied to origem + 1, a different origin from the one logins[0]
            // has.
            Dados.IncluirUsuario(Produto, logado, origens: outraOrigem);

            // With a CPF filter, NaoDefinido and "T" apply no type or status filter, so all three
            // users count. Master with "S" leaves the two active ones. Loja matches none, because
            // Dados creates Master users by default.
            Assert.Equal(3, _bo.ConsultarUsuario_QtdListaPaginada(logado, "", "", cpf, TipoUsuario.NaoDefinido, 0, "T"));
            Assert.Equal(2, _bo.ConsultarUsuario_QtdListaPaginada(logado, "", "", cpf, TipoUsuario.Master, 0, "S"));
            Assert.Equal(0, _bo.ConsultarUsuario_QtdListaPaginada(logado, "", "", cpf, TipoUsuario.Loja, 0, "T"));
            // Passing origem keeps only logins[0]. The last two arguments are a zero-based page
            // and a page size. Page 1 of size 1 is the second user, and page 3 of size 10 lies
            // past the end, giving null rather than an empty list.
            Assert.Equal(logins[0], Assert.Single(_bo.ConsultarUsuario_ListaPaginada(logado, "", "", cpf, TipoUsuario.NaoDefinido, origem, "T", 0, 10)).Login);
            Assert.Equal(logins[1], Assert.Single(_bo.ConsultarUsuario_ListaPaginada(logado, "", "", cpf, TipoUsuario.NaoDefinido, 0, "T", 1, 1)).Login);
            Assert.Null(_bo.ConsultarUsuario_ListaPaginada(logado, "", "", cpf, TipoUsuario.NaoDefinido, 0, "T", 3, 10));

            var codigo = _bo.ConsultarUsuario_Login(logins[1]).CodigoUsuario;
            // The Cartao variants take an external code and a user code ahead of the usual
            // filters; either one alone narrows the result to a single user, even with an empty
            // CPF.
            Assert.Equal(1, _bo.ConsultarUsuario_QtdListaPaginadaCartao("EXT" + logins[1], 0, logado, "", "", "", TipoUsuario.NaoDefinido, 0, "T"));
            Assert.Equal(1, _bo.ConsultarUsuario_QtdListaPaginadaCartao("", codigo, logado, "", "", cpf, TipoUsuario.NaoDefinido, 0, "T"));
            Assert.Equal(logins[1], Assert.Single(_bo.ConsultarUsuario_ListaPaginadaCartao("", codigo, logado, "", "", "", TipoUsuario.NaoDefinido, 0, "T", 0, 10)).Login);
        }

        // Active users of the same type sharing a CPF: one is returned, several are an error except for stores.
        [Theory]
        [InlineData(TipoUsuario.Master, 1, false)]
        [InlineData(TipoUsuario.Master, 2, true)]
        [InlineData(TipoUsuario.Loja, 2, false)]
        public void UsuariosAtivosDaMesmaPessoa(TipoUsuario tipo, int quantidade, bool erro)
        {
            // Creates quantidade active users and one inactive user, all with the same CPF and
            // type, so the inactive one must never count. Two active Masters throw, while two
            // active Lojas are both returned.
            var cpf = Dados.NovoCpf();
            for (int i = 0; i < quantidade; i++)
                Dados.IncluirUsuario(Produto, Dados.NovoLogin(), cpf, tipo);
            var inativo = Dados.NovoLogin();
            Dados.IncluirUsuario(Produto, inativo, cpf, tipo);
            _bo.AlterarStatus(inativo, TipoSituacao.Inativo, "127.0.0.1");
            // The probe sets only CPF and type, which is all this lookup needs here.
            var usuario = new Usuario { CPF = cpf, TipoUsuario = tipo };

            if (erro)
                Assert.Throws<MsgErroException>(() => _bo.ConsultarUsuariosAtivosDaMesmaPessoa(usuario));
            else
                Assert.Equal(quantidade, _bo.ConsultarUsuariosAtivosDaMesmaPessoa(usuario).Count);
        }

        // A user created with a group and an origin, then changed.
        [Fact]
        public void IncluirEAlterarUsuario()
        {
            var grupos = new BoGrupoUsuario(Produto);
            // Two groups are created so that the change can swap the user's only group for the
            // other one.
            var grupo1 = grupos.IncluirGrupoUsuario("G" + Dados.NovoLogin(), TipoAcessoUsuario.Interno, false, 0);
            var grupo2 = grupos.IncluirGrupoUsuario("G" + Dados.NovoLogin(), TipoAcessoUsuario.Interno, true, 0);
            // The alçada uses a value-based calculation with a limit of 1000; its code is linked
            // on inclusion and read back by name.
            var alcada = new BoAlcadaEsteira(Produto).IncluirAlcadaEsteira("ALCADA", TipoCalculoAlcada.Valor, 1000, new() { "A" }, TipoAcessoUsuario.Interno, 1);
            var origens = new OrigemUsuario();
            origens.Origens.Add(new Origem("123", "", TipoOrigem.Loja));
            var login = Dados.NovoLogin();
            var codigo = Dados.IncluirUsuario(Produto, login, grupos: new GruposUsuario { new GrupoUsuario { CodigoGrupo = grupo1 } }, origens: origens,
                codigoAlcada: alcada);

            var incluido = _bo.ConsultarUsuario_Codigo(codigo);
            Assert.Equal(grupo1, Assert.Single(incluido.GruposUsuario).CodigoGrupo);
            // Origin codes come back zero-padded to six digits, so "123" reads back as "000123".
            Assert.Equal("000123", Assert.Single(incluido.Origens).Codigo);
            Assert.False(incluido.Auditoria);
            Assert.Equal("ALCADA", incluido.AlcadaUsuario.NomeAlcada);

            var novaOrigem = new OrigemUsuario();
            novaOrigem.Origens.Add(new Origem("456", "", TipoOrigem.Promotora));
            // A null password leaves the stored one unchanged, as the later check against
            // Dados.SenhaValida shows. The name is stored upper-cased: "Novo Nome" reads back as
            // "NOVO NOME".
            _bo.AlterarUsuario(codigo, login, null, "Novo Nome", new DateTime(1985, 2, 3), TipoUsuario.Supervisor, PerfilUsuario.Gestor,
                new GruposUsuario { new GrupoUsuario { CodigoGrupo = grupo2 } }, TipoAcessoUsuario.Externo, "novo@teste.com", 0, true, false,
                "NOVOEXT" + login, true, "ADMIN", novaOrigem, true, "10.0.0.1", true, true, "tok");

            var alterado = _bo.ConsultarUsuario_Login(login);
            Assert.Equal(("NOVO NOME", TipoUsuario.Supervisor, PerfilUsuario.Gestor, TipoAcessoUsuario.Externo, "novo@teste.com"),
                (alterado.NomeUsuario, alterado.TipoUsuario, alterado.PerfilUsuario, alterado.TipoAcessoUsuario, alterado.Email));
            Assert.Equal((true, false, true, true, true, true, "tok"), (alterado.ConsultaNaoPerturbeManual, alterado.ConsultaNaoPerturbeBase,
                alterado.VisualizacaoPropria, alterado.BloqueiaIPAcesso, alterado.AutenticaMFA, alterado.AcionaApi, alterado.TokenUsuario));
            Assert.Equal(Dados.SenhaValida, alterado.Senha);
            Assert.Equal(grupo2, Assert.Single(alterado.GruposUsuario).CodigoGrupo);
            Assert.True(alterado.Auditoria);
            // The new promotora origin replaces the old store origin instead of being added to it.
            var origem = Assert.Single(alterado.Origens);
            Assert.Equal(("000456", TipoOrigem.Promotora), (origem.Codigo, origem.Tipo));
        }

        [Theory]
        [InlineData("", "Nome", "O login não pode ser vazio")]
        [InlineData("LOGIN", " ", "O nome do usuário não pode ser vazio")]
        public void IncluirUsuarioSemLoginOuNomeRecusado(string login, string nome, string mensagem)
        {
            // An empty login and a whitespace-only name are each refused with their own
            // MsgWarningException message.
            var ex = Assert.Throws<MsgWarningException>(() => _bo.IncluirUsuario(login, Dados.SenhaValida.ToSecureString(), nome, "52998224725",
                new DateTime(1990, 5, 1), TipoUsuario.Master, PerfilUsuario.Operador, new GruposUsuario(), TipoAcessoUsuario.Interno,
                "x@teste.com", 0, false, false, "", false, "ADMIN", new OrigemUsuario(), false));
            Assert.Equal(mensagem, ex.Message);
        }

        [Fact]
        public void IncluirUsuarioComSenhaFracaRecusado()
        {
            var login = Dados.NovoLogin();
            // A weak password is refused before anything is written; the login cannot be found
            // afterwards.
            Assert.Throws<MsgWarningException>(() => _bo.IncluirUsuario(login, "fraca".ToSecureString(), "Nome", "52998224725",
                new DateTime(1990, 5, 1), TipoUsuario.Master, PerfilUsuario.Operador, new GruposUsuario(), TipoAcessoUsuario.Interno,
                "x@teste.com", 0, false, false, "", false, "ADMIN", new OrigemUsuario(), false));
            Assert.Null(_bo.ConsultarUsuario_Login(login));
        }

        // A new password is stored; the current one, or one outside the policy, is refused.
        [Fact]
        public void AlterarSenha()
        {
            var login = Dados.NovoLogin();
            Dados.IncluirUsuario(Produto, login);

            // Reusing the current password is refused, and so is a password made only of lowercase
            // letters and digits. A password meeting the policy is then stored, and
            // UltimaAlteracaoSenha is set.
            Assert.Throws<MsgWarningException>(() => _bo.AlterarSenha(login, Dados.SenhaValida.ToSecureString(), "127.0.0.1"));
            Assert.Throws<MsgWarningException>(() => _bo.AlterarSenha(login, "semespecial123".ToSecureString(), "127.0.0.1"));
            _bo.AlterarSenha(login, "Outra#Senha456".ToSecureString(), "127.0.0.1");

            var usuario = _bo.ConsultarUsuario_Login(login);
            Assert.Equal("Outra#Senha456", usuario.Senha);
            Assert.NotNull(usuario.UltimaAlteracaoSenha);
        }

        // Changing the password, or the status to anything but active, revokes the login's sessions.
        [Theory]
        [InlineData(null, false)]
        [InlineData(TipoSituacao.Inativo, false)]
        [InlineData(TipoSituacao.Ativo, true)]
        public void AlterarSenhaOuStatusRevogaSessoes(TipoSituacao? status, bool sessaoValida)
        {
            var login = Dados.NovoLogin();
            Dados.IncluirUsuario(Produto, login);
            var sessoes = new BoSessaoAcesso(Produto);
            // The session's id and version are both needed by ValidarSessao. A password change or
            // a move to Inativo invalidates the session, while setting Ativo keeps it valid.
            var sessao = sessoes.AbrirOuSubstituirSessao(login, false, "127.0.0.1", "teste", "teste");

            if (status == null)
                _bo.AlterarSenha(login, "Outra#Senha456".ToSecureString(), "127.0.0.1");
            else
                _bo.AlterarStatus(login, status.Value, "127.0.0.1");

            Assert.Equal(sessaoValida, sessoes.ValidarSessao(login, sessao.SessaoId, sessao.VersaoSessao, false));
            // In the password branch the status is untouched, so a newly included user is still
            // expected to be Ativo.
            Assert.Equal(status ?? TipoSituacao.Ativo, _bo.ConsultarUsuario_Login(login).Status);
        }

        // The single-field changes, each read back.
        [Fact]
        public void AlteracoesPontuaisDoUsuario()
        {
            var login = Dados.NovoLogin();
            var codigo = Dados.IncluirUsuario(Produto, login);
            // A fixed timestamp lets UltimoAcesso be compared exactly.
            var acesso = new DateTime(2024, 3, 4, 5, 6, 7);

            _bo.AlterarAutenticaMFA(codigo, true, "ADMIN", "127.0.0.1");
            _bo.AlterarUsuarioCodExt(login, "CX" + login, "127.0.0.1");
            _bo.AlterarAcionaApi(login, true, "127.0.0.1");
            // GerarTokenUsuario both returns the token and stores it, so the returned value must
            // equal TokenUsuario.
            var token = _bo.GerarTokenUsuario(login, "127.0.0.1");
            _bo.AceiteTermoResponsabilidade(login, "127.0.0.1");
            _bo.AtualizarUltimoAcesso(login, acesso);
            _bo.Gravar2FAUsuario(codigo, "SEGREDO");

            var usuario = _bo.ConsultarUsuario_Login(login);
            Assert.True(usuario.AutenticaMFA);
            Assert.Equal("CX" + login, usuario.CodigoExterno);
            Assert.True(usuario.AcionaApi);
            Assert.False(string.IsNullOrEmpty(token));
            Assert.Equal(token, usuario.TokenUsuario);
            // The acceptance is stamped with the current day and compared by date only.
            Assert.Equal(DateTime.Today, usuario.DataTermoResponsabilidade.Date);
            Assert.Equal(acesso, usuario.UltimoAcesso);
            Assert.Equal("SEGREDO", usuario.MFASecretKey);
            // A user code of 0 is refused with MsgWarningException.
            Assert.Throws<MsgWarningException>(() => _bo.AlterarAutenticaMFA(0, true, "ADMIN", "127.0.0.1"));
        }

        // Without an active origin the login's origin is not valid.
        [Fact]
        public void ValidarOrigemAtivaSoComOrigemAtiva()
        {
            // The origin register belongs to the products: nothing in the library writes it.
            var ativa = Random.Shared.Next(100000, 999999);
            // Inserts two store origins with consecutive codes, the first active ('S') and the
            // second not ('N'), binding @p0 and @p1 in order. Next excludes its upper bound, so
            // ativa ranges from 100000 to 999998 and ativa + 1 is at most 999999, always six
            // digits.
            Banco.Executar("BPOACECONSIG", "INSERT INTO ORIGEM (ORTPORG, ORCODORG, ORDESCRICAO, ORATIVO) VALUES ('L', @p0, 'LOJA', 'S'), ('L', @p1, 'LOJA', 'N')", ativa, ativa + 1);
            // Usuario creates a user with one store origin of the given code and returns the
            // user's login.
            string Usuario(int codigoOrigem)
            {
                var origens = new OrigemUsuario();
                origens.Origens.Add(new Origem(codigoOrigem.ToString(), "", TipoOrigem.Loja));
                var login = Dados.NovoLogin();
                Dados.IncluirUsuario(Produto, login, origens: origens);
                return login;
            }

            Assert.True(_bo.ValidarOrigemAtiva(Usuario(ativa)));
            Assert.False(_bo.ValidarOrigemAtiva(Usuario(ativa + 1)));
        }

        // Every change leaves a history row; notes are inserted, read, changed and deleted.
        [Fact]
        public void HistoricoEObservacoes()
        {
            var login = Dados.NovoLogin();
            var codigo = Dados.IncluirUsuario(Produto, login);
            // Inclusion writes one history row and the status change writes another, giving two
            // rows; the newest one carries Bloqueado.
            _bo.AlterarStatus(login, TipoSituacao.Bloqueado, "10.1.1.1");

            var historico = _bo.ConsultarUsuarioHistorico(login);
            Assert.Equal(2, historico.Count);
            Assert.Equal(TipoSituacao.Bloqueado, historico.OrderByDescending(h => h.DataRegistro).First().Status);

            // Notes can be inserted field by field or as a UsuarioObservacao, and both forms come
            // back in insertion order.
            _bo.InserirUsuarioObservacao(codigo, "primeira", TipoSituacao.Ativo, "ADMIN");
            _bo.InserirUsuarioObservacao(new UsuarioObservacao { CodigoUsuario = codigo, Observacao = "segunda", SituacaoUsuario = TipoSituacao.Bloqueado, UsuarioCadastroObservacao = "ADMIN" });
            var observacoes = _bo.ConsultarUsuarioObservacao(codigo);
            Assert.Equal(new[] { "primeira", "segunda" }, observacoes.Select(o => o.Observacao));

            // NumeroSequencial identifies a note within its user; the two-argument lookup returns
            // only that note.
            var segunda = observacoes[1].NumeroSequencial;
            _bo.AlterarUsuarioObservacao(codigo, segunda, "alterada", TipoSituacao.Inativo, "ADMIN");
            var alterada = Assert.Single(_bo.ConsultarUsuarioObservacao(codigo, segunda));
            Assert.Equal(("alterada", TipoSituacao.Inativo, "ADMIN"), (alterada.Observacao, alterada.SituacaoUsuario, alterada.UsuarioCadastroObservacao));

            // After the first note is deleted only the second remains, with its number unchanged,
            // so notes are not renumbered.
            _bo.ExcluirUsuarioObservacao(codigo, observacoes[0].NumeroSequencial);
            Assert.Equal(segunda, Assert.Single(_bo.ConsultarUsuarioObservacao(codigo)).NumeroSequencial);
        }
    }
}
