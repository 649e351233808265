/*
 * Exercises UsuarioService through the same keyed-service setup the web application uses, then
 * reads results back per product with fresh BoUsuario and BoGrupoUsuario instances. Every test
 * takes new logins and CPFs from Dados, so runs sharing the stores do not collide. Users are
 * seeded either directly through Dados or through the service's own IncluirUsuario. CaixaSmtp
 * supplies the product, template and mailbox for the e-mail path, and alters tokens for the
 * reset-password checks. Tests that compare origins build providers whose keyed origin services
 * return chosen documents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXTEREN.Acesso.BLL;
using IXTEREN.Acesso.DML;
using IXTEREN.Acesso.Modelos;
using IXTEREN.Padrao.Interfaces;
using IXTEREN.Stubs;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using WebAppAcesso.Services;
using Xunit;
using static IXTEREN.Acesso.DML.TiposAcesso;

namespace IXTEREN.Acesso.Tests
{
    public class UsuarioServiceTests
    {
        /// <summary>
        /// The two products a login can live in; several tests register one login in both to check
        /// cross-product behaviour.
        /// </summary>
        private const TipoProduto Consig = TipoProduto.EmprestimoConsignado;
        private const TipoProduto Cartao = TipoProduto.CartaoConsignado;

        /// <summary>The service as the web application hosts it, with its keyed origin services.</summary>
        private static UsuarioService Servico(params (string Chave, int Origem, string Documento)[] origens)
        {
            // Each tuple becomes a singleton keyed by Chave that wraps a one-entry map from Origem
            // to Documento. With no tuples the provider holds no origin services at all, which one
            // cross-product case relies on.
            var servicos = new ServiceCollection();
            foreach (var (chave, origem, documento) in origens)
                servicos.AddKeyedSingleton<IOrigemService>(chave, new OrigemService(new Dictionary<int, string> { [origem] = documento }));
            return new UsuarioService(NullLogger<UsuarioService>.Instance, servicos.BuildServiceProvider());
        }

        /// <summary>
        /// Builds a request that passes validation by default: Dados.SenhaValida, Master type,
        /// Operador profile, internal access and an e-mail derived from the login. An origem of 0
        /// leaves the origin list empty; any other number adds one promotora origin with that code.
        /// </summary>
        private static ApiAcessoIncluirUsuarioRequest Pedido(string login, TipoProduto produto, string cpf = "52998224725",
            TipoUsuario tipo = TipoUsuario.Master, int origem = 0) => new ApiAcessoIncluirUsuarioRequest
        {
            Login = login, Senha = Dados.SenhaValida, NomeUsuario = "Usuario " + login, CPF = cpf, DataNascimento = new DateTime(1990, 5, 1),
            TipoUsuario = (int)tipo, PerfilUsuario = (int)PerfilUsuario.Operador, TipoAcessoUsuario = (int)TipoAcessoUsuario.Interno,
            Email = login.ToLower() + "@teste.com", TipoProduto = (int)produto, UsuarioCadastro = "ADMIN",
            OrigemUsuario = new OrigemUsuarioDTO { Origens = origem == 0 ? new List<OrigemDTO>() : new List<OrigemDTO> { new OrigemDTO { Codigo = origem.ToString(), Descricao = "Promotora", Tipo = "P" } } }
        };

        [Fact]
        public async Task IncluirUsuario_SemEmail_ConsultarUsuariosProdutosDevolveOUsuarioDoProduto()
        {
            var login = Dados.NovoLogin();
            var servico = Servico();

            // PossuiEnvioEmailIncluirUsuario is not set, so no e-mail step runs and the plain
            // success message is expected. ConsultarUsuariosProdutos then fills only the Consig
            // slot.
            var resposta = await servico.IncluirUsuario(Pedido(login, Consig));
            var produtos = servico.ConsultarUsuariosProdutos(login);

            Assert.True(resposta.Sucesso, resposta.Validacao);
            Assert.Equal("Usuário incluído com sucesso", resposta.Validacao);
            Assert.Equal(resposta.CodigoUsuario, produtos.UsuarioConsig.CodigoUsuario);
            Assert.Equal(login, produtos.UsuarioConsig.Login);
            Assert.Null(produtos.UsuarioCartao);
        }

        [Fact]
        public async Task IncluirUsuario_ComEmail_EnviaADefinicaoDeSenhaOuDizPorQueNao_SenhaVaziaNaoInclui()
        {
            CaixaSmtp.Preparar();
            var comTemplate = Pedido(Dados.NovoLogin(), CaixaSmtp.Produto);
            var semTemplate = Pedido(Dados.NovoLogin(), CaixaSmtp.Produto);
            var semSenha = Pedido(Dados.NovoLogin(), CaixaSmtp.Produto);
            // Both of these requests ask for the e-mail, but only comTemplate gets a template
            // path, so semTemplate isolates a failure in the mail step.
            comTemplate.PossuiEnvioEmailIncluirUsuario = semTemplate.PossuiEnvioEmailIncluirUsuario = true;
            comTemplate.TemplatePath = CaixaSmtp.Template;
            comTemplate.BaseUrl = semTemplate.BaseUrl = "https://acesso.exemplo";
            // An empty password must stop the inclusion itself, not just the mail.
            semSenha.Senha = string.Empty;

            var enviado = await Servico().IncluirUsuario(comTemplate);
            var naoEnviado = await Servico().IncluirUsuario(semTemplate);
            var naoIncluido = await Servico().IncluirUsuario(semSenha);

            // On success the message names the address the mail went to, and the mailbox holds a
            // message with the subject "Definição de senha".
            Assert.Equal($"Usuário incluído com sucesso. Um e-mail de definição de senha foi enviado para o e-mail {comTemplate.Email}", enviado.Validacao);
            Assert.Equal("Definição de senha", CaixaSmtp.Recebida(comTemplate.Email).Assunto);
            // A failed mail does not undo the inclusion: Sucesso stays true and the reason is
            // appended to the end of the message.
            Assert.True(naoEnviado.Sucesso);
            Assert.EndsWith("erro ao enviar e-mail de definição de senha: Caminho do template de e-mail inválido", naoEnviado.Validacao);
            Assert.False(naoIncluido.Sucesso);
            Assert.StartsWith("Erro na inclusão do usuário: Senha não pode ser vazia", naoIncluido.Validacao);
            // The refused user cannot be found in the product's store, so the refusal happens
            // before anything is stored.
            Assert.Null(new BoUsuario(CaixaSmtp.Produto).ConsultarUsuario_Login(semSenha.Login));
        }

        [Fact]
        public void AlterarSenha_MudaEmCadaProdutoDoLogin_LoginDesconhecidoNaoEncontrado()
        {
            var login = Dados.NovoLogin();
            // The same login exists in both products, and the service changes the password in
            // each, as both per-product lookups verify.
            Dados.IncluirUsuario(Consig, login);
            Dados.IncluirUsuario(Cartao, login);
            var desconhecido = Dados.NovoLogin();

            var alterada = Servico().AlterarSenha(new ApiAcessoAlterarSenhaRequest { Usuario = login, Senha = "Nova@Senha4567", IPUsuario = "127.0.0.1" });
            // A login found in no product returns Sucesso false with a message quoting the login;
            // nothing is thrown.
            var naoEncontrado = Servico().AlterarSenha(new ApiAcessoAlterarSenhaRequest { Usuario = desconhecido, Senha = "Nova@Senha4567", IPUsuario = "127.0.0.1" });

            Assert.True(alterada.Sucesso, alterada.Validacao);
            Assert.Equal("Nova@Senha4567", new BoUsuario(Consig).ConsultarUsuario_Login(login).Senha);
            Assert.Equal("Nova@Senha4567", new BoUsuario(Cartao).ConsultarUsuario_Login(login).Senha);
            Assert.False(naoEncontrado.Sucesso);
            Assert.Equal($"Usuário '{desconhecido}' não encontrado", naoEncontrado.Validacao);
        }

        [Fact]
        public void IsManyProductsUserEConsultarUsuariosLogin_DizemEmQuaisProdutosEstaOLogin()
        {
            var emDois = Dados.NovoLogin();
            var emUm = Dados.NovoLogin();
            Dados.IncluirUsuario(Consig, emDois);
            Dados.IncluirUsuario(Cartao, emDois);
            Dados.IncluirUsuario(Cartao, emUm);
            var servico = Servico();

            // IsManyProductsUser answers true for two products and false for one, but fills the
            // out list in both cases. The order is Consig then Cartao, the same order
            // ConsultarUsuariosLogin uses.
            Assert.True(servico.IsManyProductsUser(emDois, out var produtosDeDois));
            Assert.Equal(new[] { Consig, Cartao }, produtosDeDois);
            Assert.False(servico.IsManyProductsUser(emUm, out var produtosDeUm));
            Assert.Equal(new[] { Cartao }, produtosDeUm);
            Assert.Equal(new[] { Consig, Cartao }, servico.ConsultarUsuariosLogin(emDois).Select(u => u.TipoProduto));
        }

        [Fact]
        public async Task ObterUsuarioProdutoCruzado_MesmoCpfEDocumentoDeOrigem_DevolveOUsuarioDoOutroProduto()
        {
            // The master pair shares one CPF across the two products under different logins. The
            // promotora pair shares another CPF but is tied to origins 101 and 202.
            var cpfMaster = Dados.NovoCpf();
            var master = Dados.NovoLogin();
            var masterCartao = Dados.NovoLogin();
            Dados.IncluirUsuario(Consig, master, cpfMaster);
            Dados.IncluirUsuario(Cartao, masterCartao, cpfMaster);
            var cpf = Dados.NovoCpf();
            var promotora = Pedido(Dados.NovoLogin(), Consig, cpf, TipoUsuario.Promotora, origem: 101);
            var promotoraCartao = Pedido(Dados.NovoLogin(), Cartao, cpf, TipoUsuario.Promotora, origem: 202);
            await Servico().IncluirUsuario(promotora);
            await Servico().IncluirUsuario(promotoraCartao);
            var usuario = new BoUsuario(Consig).ConsultarUsuario_Login(promotora.Login);

            // The two providers differ only in the document returned for origin 202.
            var mesmoDocumento = Servico(("EmprestimoConsignado_Promotora", 101, "11222333000181"), ("CartaoConsignado_Promotora", 202, "11222333000181"));
            var outroDocumento = Servico(("EmprestimoConsignado_Promotora", 101, "11222333000181"), ("CartaoConsignado_Promotora", 202, "99888777000166"));

            // For a Master the shared CPF is enough: no origin services are registered, yet the
            // Cartao user is found.
            Assert.Equal(masterCartao, Servico().ObterUsuarioProdutoCruzado(Consig, new BoUsuario(Consig).ConsultarUsuario_Login(master))?.Login);
            // For a Promotora the origin documents on both sides must also match. Matching
            // documents find the other user, while a different document, no origin services or a
            // null user each give null.
            Assert.Equal(promotoraCartao.Login, mesmoDocumento.ObterUsuarioProdutoCruzado(Consig, usuario)?.Login);
            Assert.Null(outroDocumento.ObterUsuarioProdutoCruzado(Consig, usuario));
            Assert.Null(Servico().ObterUsuarioProdutoCruzado(Consig, usuario));
            Assert.Null(Servico().ObterUsuarioProdutoCruzado(Consig, null));
        }

        [Fact]
        public void RetornarRotinasUsuario_JuntaAsRotinasDosGruposSemRepetir()
        {
            // Grupo creates an internal group with a unique name, attaches the given routines
            // under system VENDAS and returns the group's code.
            var bo = new BoGrupoUsuario(Consig);
            int Grupo(params string[] rotinas)
            {
                var codigo = bo.IncluirGrupoUsuario("Grupo " + Guid.NewGuid().ToString("N")[..8], TipoAcessoUsuario.Interno, false, 0);
                bo.IncluirRotinaGrupoUsuario(codigo, new Rotinas(rotinas.Select(r => new Rotina { NomeSistema = "VENDAS", NomeRotina = r })));
                return codigo;
            }
            var login = Dados.NovoLogin();
            // Both groups carry Pedido, so the merged result must hold three distinct routines,
            // not four.
            Dados.IncluirUsuario(Consig, login, grupos: new GruposUsuario { new GrupoUsuario { CodigoGrupo = Grupo("Pedido", "Cliente") }, new GrupoUsuario { CodigoGrupo = Grupo("Pedido", "Estoque") } });

            var rotinas = Servico().RetornarRotinasUsuario(Consig, new BoUsuario(Consig).ConsultarUsuario_Login(login));

            // The names are sorted before comparing, so only membership and the absence of repeats
            // are checked, not the order returned.
            Assert.Equal(new[] { "Cliente", "Estoque", "Pedido" }, rotinas.Select(r => r.NomeRotina).OrderBy(r => r));
        }

        [Fact]
        public void GetAvailableModules_ClienteComTodosOsProdutos_MostraTodosOsModulos()
        {
            // An empty ConsultaUsuariosResponse must yield a menu in which every boolean property
            // is true. The reflection loop covers every MenuModel property and uses its name as
            // the failure message.
            var menu = Servico().GetAvailableModules(new ConsultaUsuariosResponse());

            Assert.All(typeof(MenuModel).GetProperties(), p => Assert.True((bool)p.GetValue(menu), p.Name));
        }

        [Fact]
        public void IsValidTokenResetPassword_UsuarioCertoPassa_DadosErradosOuTokenVencidoNao()
        {
            var login = Dados.NovoLogin();
            var email = login.ToLower() + "@teste.com";
            Dados.IncluirUsuario(Consig, login, email: email);
            var bo = new BoUsuario(Consig);
            // The token carries the birth date, login, CPF and e-mail. Validation checks them
            // against the stored user: a wrong CPF, wrong e-mail or unknown login each has its own
            // message.
            var token = bo.GerarTokenEsqueciMinhaSenha(new DateTime(1990, 5, 1), login, "52998224725", email);
            // Validar turns the outcome into an empty string on success, or into the error message
            // otherwise, so each assertion reads as an expected message.
            string Validar(string t) => Servico().IsValidTokenResetPassword(t, out var mensagem, out _) ? string.Empty : mensagem;

            Assert.True(Servico().IsValidTokenResetPassword(token, out var semErro, out var usuario), semErro);
            Assert.Equal(login, usuario.Login);
            // A token aged by three hours is reported as expired, and one altered by SemAssinatura
            // as invalid.
            Assert.Equal("Token expirado", Validar(CaixaSmtp.Envelhecido(token, TimeSpan.FromHours(3))));
            Assert.Equal("Token inválido", Validar(CaixaSmtp.SemAssinatura(token)));
            Assert.Equal("Cpf inválido", Validar(bo.GerarTokenEsqueciMinhaSenha(new DateTime(1990, 5, 1), login, "52998224726", email)));
            Assert.Equal("Cpf inválido", Validar(bo.GerarTokenEsqueciMinhaSenha(new DateTime(1990, 5, 1), login, "11144477735", email)));
            Assert.Equal("E-mail inválido", Validar(bo.GerarTokenEsqueciMinhaSenha(new DateTime(1990, 5, 1), login, "52998224725", "outro@teste.com")));
            Assert.Equal("Login não encontrado", Validar(bo.GerarTokenEsqueciMinhaSenha(new DateTime(1990, 5, 1), Dados.NovoLogin(), "52998224725", email)));
        }
    }
}
