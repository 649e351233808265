// A caller of IXTEREN.Acesso doing what the web application does: it reads its settings, registers the
// library's services and uses them to create a user, read it back, sign in, make the SSO link and open
// and validate a session. The database is the one db/server.sh starts.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using IXTEREN.Acesso.BLL;
using IXTEREN.Acesso.Interfaces;
using IXTEREN.Acesso.Modelos;
using IXTEREN.Acesso.Services;
using IXTEREN.Clientes;
using IXTEREN.Padrao.Modelos;
using IXTEREN.Util.Tipos;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using WebAppAcesso.Services;
using static IXTEREN.Acesso.DML.TiposAcesso;

// The web application's settings section.
var json = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json")));
// GetProperty throws KeyNotFoundException when the file has no AppSettings section. Deserialize
// uses the default System.Text.Json options, so the JSON names must match BaseAppSettings'
// property names, including case.
var appSettings = json.RootElement.GetProperty("AppSettings").Deserialize<BaseAppSettings>();

var services = new ServiceCollection();
services.AddLogging();
// Options.Create wraps this one instance, so every service that asks for IOptions<BaseAppSettings>
// gets the settings object read above.
services.AddSingleton(Options.Create(appSettings));
// UsuarioService takes its keyed IOrigemService ("{TipoProduto}_{TipoUsuario}") from the provider itself.
services.AddScoped(sp => (IKeyedServiceProvider)sp);
services.AddScoped<IUsuarioService, UsuarioService>();
services.AddScoped<ILoginService, LoginService>();
services.AddScoped<IMultiFactorAuthService, MultiFactorAuthService>();

// Both are disposed when the program ends, the scope first since it is declared later. The three
// services below are scoped, so they are taken from the scope and are disposed with it.
using var provider = services.BuildServiceProvider();
using var scope = provider.CreateScope();
var usuarioService = scope.ServiceProvider.GetRequiredService<IUsuarioService>();
var loginService = scope.ServiceProvider.GetRequiredService<ILoginService>();
var mfaService = scope.ServiceProvider.GetRequiredService<IMultiFactorAuthService>();

const TipoProduto produto = TipoProduto.EmprestimoConsignado;
// A fresh login on each run: "N" formats the GUID as 32 hex digits with no hyphens, and the first
// six are kept and upper-cased. That gives something like EXEMPLO3FA2C9, so reruns against the
// same database don't reuse a login.
var login = "EXEMPLO" + Guid.NewGuid().ToString("N")[..6].ToUpper();
const string senha = "Senha@Forte123";

// The request carries the enum fields as ints, so each is cast to its member number: Master gives
// 6, Operador 1, Interno 1 and EmprestimoConsignado 1.
var inclusao = await usuarioService.IncluirUsuario(new ApiAcessoIncluirUsuarioRequest
{
    Login = login, Senha = senha, NomeUsuario = "Maria Exemplo", CPF = "52998224725", DataNascimento = new DateTime(1990, 5, 1),
    TipoUsuario = (int)TipoUsuario.Master, PerfilUsuario = (int)PerfilUsuario.Operador, TipoAcessoUsuario = (int)TipoAcessoUsuario.Interno,
    Email = "maria@exemplo.com", TipoProduto = (int)produto, UsuarioCadastro = "EXEMPLO"
});
Console.WriteLine($"Criar usuário {login}: {inclusao.Validacao} (código {inclusao.CodigoUsuario})");

// Single throws when the lookup returns no user or more than one, so the example stops here unless
// exactly one user is stored under this login.
var usuario = usuarioService.ConsultarUsuariosLogin(login).Single();
Console.WriteLine($"Ler de volta: {usuario.Login} - {usuario.NomeUsuario}, CPF {usuario.CPF}, produto {usuario.TipoProduto}, ativo {usuario.Ativo}");

var autenticacao = loginService.Authenticate(login, senha.ToSecureString(), "127.0.0.1");
Console.WriteLine($"Entrar: {autenticacao.Usuarios.Count} usuário(s) aceito(s)");
foreach (var erro in autenticacao.ValidationErrors)
    Console.WriteLine($"  {erro.Key}: {erro.Value}");

Console.WriteLine($"Link SSO para o Consignado: {loginService.GeraUrlRedirecionamentoComToken(login, ProdutoIXTEREN.CONSIGNADO)}");

// MFA counts as required only when the feature is on and the user read back has AutenticaMFA set.
var exigeMfa = mfaService.IsMFAFeatureEnabled() && usuario.AutenticaMFA;
var sessoes = new BoSessaoAcesso(produto);
// The session is opened under the same product as the user; the second argument is true exactly
// when MFA is not required.
var sessao = sessoes.AbrirOuSubstituirSessao(login, !exigeMfa, "127.0.0.1", "IXTEREN.Acesso.Exemplo", "Exemplo");
Console.WriteLine($"Sessão aberta: {sessao.SessaoId} versão {sessao.VersaoSessao}, expira {sessao.ExpiraEm:yyyy-MM-dd HH:mm}");
// Validation passes back the id and version this call returned, together with the same MFA flag.
Console.WriteLine($"Sessão válida (MFA exigido: {exigeMfa}): {sessoes.ValidarSessao(login, sessao.SessaoId, sessao.VersaoSessao, exigeMfa)}");
