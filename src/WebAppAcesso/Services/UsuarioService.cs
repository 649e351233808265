/*
 * Implements the user operations behind the access web app: password change, user lookup, user
 * creation, cross-product user matching, menu flags, routine lists and reset-token validation.
 * Most operations loop over the products enabled for the configured client
 * (SiglaClienteHelper.GetProdutosCliente(Sigla.Cliente)). For each product they build a
 * product-scoped BoUsuario, DispatcherUsuario or BoOrigemUsuario, so one login can map to a
 * separate user record per product. Cross-product matching pairs the two consignado products and
 * compares the document ids of each user's origins, which are resolved through keyed
 * IOrigemService instances. Besides the injected logger and keyed provider, nothing is kept
 * between calls.
 */
using AutoMapper;
using IXTEREN.Acesso.BLL;
using IXTEREN.Acesso.DAL;
using IXTEREN.Acesso.DML;
using static IXTEREN.Acesso.DML.TiposAcesso;
using IXTEREN.Acesso.Helpers;
using IXTEREN.Acesso.Interfaces;
using IXTEREN.Acesso.Modelos;
using IXTEREN.Clientes;
using IXTEREN.Padrao.Exceptions;
using IXTEREN.Padrao.Interfaces;
using IXTEREN.Util;
using IXTEREN.Util.DML;
using IXTEREN.Util.Helpers;
using IXTEREN.Util.Tipos;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading.Tasks;

namespace WebAppAcesso.Services;

/// <summary>
/// Holds no state of its own. Every call builds fresh business objects, so nothing is cached
/// between requests.
/// </summary>
public class UsuarioService(ILogger<UsuarioService> logger, IKeyedServiceProvider keyedServiceProvider) : IUsuarioService
{
    private readonly ILogger<UsuarioService> _logger = logger;
    /// <summary>
    /// Read in ObterCPFCNPJOrigemUsuario with keys of the form "{TipoProduto}_{TipoUsuario}".
    /// GetKeyedService returns null for an unregistered key instead of throwing, and that null case
    /// is handled there.
    /// </summary>
    private readonly IKeyedServiceProvider _keyedServiceProvider = keyedServiceProvider;

    /// <summary>
    /// Applies the same new password in every product where the login exists and returns one
    /// combined result. A failure in one product does not stop the others, so a partial change is
    /// possible. It is reported as Sucesso = false, with one line per failed product.
    /// </summary>
    public ApiAcessoBaseResponse AlterarSenha(ApiAcessoAlterarSenhaRequest request)
    {
        var sbErros = new StringBuilder();

        // IsManyProductsUser fills produtosLogin with every product holding the login, and its
        // boolean only says whether there are two or more. On false the list may still hold
        // exactly one product, which the loop below handles, so only an empty list ends here.
        if (!IsManyProductsUser(request.Usuario, out var produtosLogin))
        {
            if (produtosLogin.Count <= 0)
            {
                _logger.LogWarning("Usuário '{Login}' não encontrado", request.Usuario);
                // Logs the products that were searched, so a missing user can be told apart from a
                // client configured with no matching products.
                _logger.LogDebug("Produtos disponiveis cliente {Produtos}", string.Join(", ", SiglaClienteHelper.GetProdutosCliente(Sigla.Cliente).Select(p => p.ToString())));
                return new ApiAcessoBaseResponse { Sucesso = false, Validacao = $"Usuário '{request.Usuario}' não encontrado" };
            }
        }

        foreach (var item in produtosLogin)
        {
            _logger.LogInformation("Alterando senha do usuário {Login} para o produto {Produto}", request.Usuario, item);

            try
            {
                new BoUsuario(item).AlterarSenha(request.Usuario, request.Senha.ToSecureString(), request.IPUsuario);
                _logger.LogInformation("Senha do usuário {Usuario} alterado com sucesso.", request.Usuario);
            }
            catch (BaseIxterenException ex)
            {
                // Both the application's base exception type and any other exception are collected
                // rather than rethrown. The message text only distinguishes expected business
                // failures from unexpected ones.
                _logger.LogError(ex, "Impossível de alterar senha do usuario {Usuario} no produto {Produto}", request.Usuario, item);
                sbErros.AppendLine($"Não foi possível alterar a senha no produto {item}. Mensagem: {ex}");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erro durante alteração de senha do usuario {Usuario} no produto {Produto}", request.Usuario, item);
                sbErros.AppendLine($"Um erro inesperado ocorreu ao tentar alterar a senha do usuário no produto {item}. Mensagem: {ex}");
            }
        }

        // Any collected error makes the whole result a failure, even if other products were
        // updated. Example: the login exists in two products, the first succeeds and the second
        // throws, giving Sucesso false with one message line.
        if (sbErros.Length > 0)
        {
            return new ApiAcessoBaseResponse { Sucesso = false, Validacao = sbErros.ToString() };
        }

        return new ApiAcessoBaseResponse { Sucesso = true, Validacao = "Senha alterada com sucesso." };
    }

    /// <summary>
    /// Queries each client product for the login and keeps those where ConsultarUsuario_Login
    /// returns non-null, in the order GetProdutosCliente yields them. It returns true only for two
    /// or more matches, and both zero and one give false. Callers must therefore check
    /// produtosLogin.Count to tell "not found" from "single product".
    /// </summary>
    public bool IsManyProductsUser(string login, out List<TipoProduto> produtosLogin)
    {
        _logger.LogDebug("Inicio consulta de login de usuario '{Login}' nos produtos diponiveis", login);
        // Assigned before the loop, so the out list is never null, even when the client has no
        // products.
        produtosLogin = [];
        foreach (var item in SiglaClienteHelper.GetProdutosCliente(Sigla.Cliente))
        {
            if (new BoUsuario(item).ConsultarUsuario_Login(login) == null)
            {
                _logger.LogInformation("Usuário '{Login}' não encontrado para o produto: {Produto}", login, item);
                continue;
            }

            produtosLogin.Add(item);
        }

        return produtosLogin.Count > 1;
    }

    /// <summary>
    /// Returns one Usuario per product where the login exists, enriched with the Auditoria flag,
    /// the alcada record and its source product. The list is empty, never null, when nothing
    /// matches. IsValidTokenResetPassword uses only its first element.
    /// </summary>
    public IEnumerable<Usuario> ConsultarUsuariosLogin(string pLogin)
    {
        var listUsuario = new List<Usuario>();
        foreach (var item in SiglaClienteHelper.GetProdutosCliente(Sigla.Cliente))
        {
            var dalUsuario = new DispatcherUsuario(item);
            var usuario = dalUsuario.ConsultarUsuario_Login(pLogin);

            if (usuario != null)
            {
                // Auditoria becomes true when any of the user's groups has Auditoria set. Without
                // a group list it keeps whatever the dispatcher returned.
                if (usuario?.GruposUsuario != null)
                    usuario.Auditoria = usuario.GruposUsuario.Exists(x => x.Auditoria);

                // Only a positive CodigoAlcada triggers the alcada lookup, so zero or negative
                // codes leave AlcadaUsuario as loaded.
                if (usuario != null && usuario.CodigoAlcada > 0)
                {
                    var dalAlcadaEsteira = new DispatcherAlcadaEsteira(item);
                    usuario.AlcadaUsuario = dalAlcadaEsteira.ConsultarAlcada(usuario.CodigoAlcada);
                }

                // Tags the record with the product it came from, since the same login may appear
                // once per product.
                usuario.TipoProduto = item;
                listUsuario.Add(usuario);
            }
        }

        return listUsuario;
    }

    /// <summary>
    /// Does the same lookup and enrichment as ConsultarUsuariosLogin, then maps each user to
    /// UsuarioResponse and places it in a fixed slot per product. Only EmprestimoConsignado and
    /// CartaoConsignado have slots. Matches in FinanciamentoVeiculos or any other product are still
    /// queried and mapped, then dropped. A slot stays null when the login is absent from that
    /// product.
    /// </summary>
    public ConsultaUsuariosResponse ConsultarUsuariosProdutos(string pLogin)
    {
        ConsultaUsuariosResponse usrRetornarProdutos = new ConsultaUsuariosResponse();
        // The mapper configuration is rebuilt on every call and covers only Usuario to
        // UsuarioResponse, matched by member name.
        var mapper = new MapperConfiguration(cfg => cfg.CreateMap<Usuario, UsuarioResponse>()).CreateMapper();

        foreach (var item in SiglaClienteHelper.GetProdutosCliente(Sigla.Cliente))
        {
            var dalUsuario = new DispatcherUsuario(item);
            var usuario = dalUsuario.ConsultarUsuario_Login(pLogin);

            if (usuario != null)
            {
                if (usuario?.GruposUsuario != null)
                    usuario.Auditoria = usuario.GruposUsuario.Exists(x => x.Auditoria);

                if (usuario != null && usuario.CodigoAlcada > 0)
                {
                    var dalAlcadaEsteira = new DispatcherAlcadaEsteira(item);
                    usuario.AlcadaUsuario = dalAlcadaEsteira.ConsultarAlcada(usuario.CodigoAlcada);
                }

                var usuarioResponse = mapper.Map<UsuarioResponse>(usuario);
                switch (item)
                {
                    case TipoProduto.FinanciamentoVeiculos:
                        break;
                    case TipoProduto.EmprestimoConsignado:
                        usrRetornarProdutos.UsuarioConsig = usuarioResponse;
                        break;
                    case TipoProduto.CartaoConsignado:
                        usrRetornarProdutos.UsuarioCartao = usuarioResponse;
                        break;
                    default:
                        break;
                }
            }
        }

        return usrRetornarProdutos;
    }

    /// <summary>
    /// Public entry point for the cross-product lookup; it passes its arguments unchanged to
    /// ValidarUsuarioOrigem.
    /// </summary>
    public Usuario ObterUsuarioProdutoCruzado(TipoProduto tipoProdutoAtual, Usuario usuarioAtual)
    {
        return ValidarUsuarioOrigem(tipoProdutoAtual, usuarioAtual);
    }

    /// <summary>
    /// Finds the active user in the counterpart product who shares the CPF and at least one origin
    /// document with the given user. The counterpart is CartaoConsignado when the current product
    /// is EmprestimoConsignado, and EmprestimoConsignado for any other product, including
    /// CartaoConsignado itself. Returns null for a null user or when no active candidate matches.
    /// </summary>
    private Usuario ValidarUsuarioOrigem(TipoProduto tipoProduto, Usuario usuario)
    {
        if (usuario == null)
        {
            _logger.LogWarning("Usuário é nulo, não é possível validar origem.");
            return null;
        }

        var outroTipoProduto = tipoProduto == TipoProduto.EmprestimoConsignado ? TipoProduto.CartaoConsignado : TipoProduto.EmprestimoConsignado;

        _logger.LogDebug("Outro tipo do produto: {OutroTipoProduto}", outroTipoProduto);
        _logger.LogDebug("Validando origem do usuário {login} para o tipo de produto: {TipoProduto}", usuario.Login, tipoProduto.ToDescription());

        var boOrigemUsuario = new BoOrigemUsuario(tipoProduto);
        var origemUsuario = boOrigemUsuario.ConsultarOrigens_Usuario(usuario.Login);
        // For a Master user this list is just the CPF. Otherwise it holds the document ids of the
        // user's origins in the current product.
        var cpfCnpjOrigem = ObterCPFCNPJOrigemUsuario(usuario, origemUsuario, tipoProduto);

        _logger.LogDebug("Buscando usuário '{CpfCnpj}' para o tipo de produto {Produto}", usuario.CPF, outroTipoProduto.ToDescription());
        // Candidates are found by CPF, so several logins in the counterpart product can qualify.
        var usuariosOutraBase = new BoUsuario(outroTipoProduto).ConsultarUsuario_CPF(usuario.CPF);

        Usuario usuarioValido = null;

        // Inactive candidates are skipped both in this count and in the loop below.
        if (usuariosOutraBase != null && usuariosOutraBase.Count(u => u.Ativo) > 0)
        {
            _logger.LogDebug("Usuário encontrado para o produto {Produto}: {Login}", outroTipoProduto.ToDescription(), usuariosOutraBase.FirstOrDefault()?.Login);

            foreach (var item in usuariosOutraBase.Where(u => u.Ativo))
            {
                _logger.LogDebug("Verificando origem do usuário {Login} na outra base {TipoProduto}", item.Login, outroTipoProduto.ToDescription());
                var boOrigemUsuarioOutroProduto = new BoOrigemUsuario(outroTipoProduto);
                var origemUsuarioOutroProduto = boOrigemUsuarioOutroProduto.ConsultarOrigens_Usuario(item.Login);
                var cpfCnpjOrigemOutroProduto = ObterCPFCNPJOrigemUsuario(item, origemUsuarioOutroProduto, outroTipoProduto);

                // ValidarCNPJOrigem succeeds on any shared string, so a Master user (CPF-only
                // list) matches only a candidate whose list contains that CPF. The loop does not
                // stop at the first hit: with two matching candidates, the later one in
                // enumeration order is returned.
                if (ValidarCNPJOrigem(cpfCnpjOrigemOutroProduto, cpfCnpjOrigem) == true)
                {
                    _logger.LogDebug("Usuário {Login} encontrado na outra base com o mesmo CPF/CNPJ: {CpfCnpj}", item.Login, cpfCnpjOrigemOutroProduto);
                    usuarioValido = item;
                }
            }
        }

        _logger.LogDebug("Usuário encontrado na outra base: {Login}", usuarioValido?.Login ?? "Nenhum usuário encontrado");

        return usuarioValido;
    }

    /// <summary>
    /// Builds the list of document ids that identify where a user belongs. Master users return
    /// their CPF without reading origins. Otherwise each origin code is converted to int and looked
    /// up through the IOrigemService registered under "{tipoProduto}_{TipoUsuario}". Origins with
    /// no service, no record or an empty DocumentoId are skipped. When none resolves the list is
    /// empty, which makes the later intersection fail.
    /// </summary>
    private List<string> ObterCPFCNPJOrigemUsuario(Usuario usuario, OrigemUsuario origemUsuario, TipoProduto tipoProduto)
    {
        List<string> cpfCnpjOrigem = new List<string>();

        _logger.LogDebug("Tipo de produto/Sistema {TipoProduto}", tipoProduto);

        if (usuario.TipoUsuario == TipoUsuario.Master)
        {
            _logger.LogDebug("Usuário é do tipo Master, retornando CPF: {CPF}", usuario.CPF);
            cpfCnpjOrigem.Add(usuario.CPF);
            return cpfCnpjOrigem;
        }

        if (origemUsuario?.Origens is null || !origemUsuario.Origens.Any())
        {
            _logger.LogWarning("Origem do usuário não encontrada, retornando CPF/CNPJ vazio.");
            return cpfCnpjOrigem;
        }

        foreach (var item in origemUsuario.Origens)
        {
            // The key depends only on product and user type, so it is the same for every origin in
            // this loop. For example, EmprestimoConsignado with user type T gives
            // "EmprestimoConsignado_T".
            var serviceKey = $"{tipoProduto}_{usuario.TipoUsuario}";
            var boOrigem = _keyedServiceProvider.GetKeyedService<IOrigemService>(serviceKey);

            if (boOrigem is not null)
            {
                // Convert.ToInt32 throws on a non-numeric code. Nothing here catches it, so the
                // exception reaches the caller.
                IOrigem origem = boOrigem.ConsultarCodigo(Convert.ToInt32(item.Codigo));

                if (origem is not null && !string.IsNullOrEmpty(origem.DocumentoId))
                {
                    _logger.LogDebug("{Origem} encontrada: {DocumentoId}", usuario.TipoUsuario.ToDescription(), origem.DocumentoId);
                    cpfCnpjOrigem.Add(origem.DocumentoId);
                }
            }
            else
            {
                _logger.LogWarning("Nenhum serviço de origem encontrado para a chave: {ServiceKey}", serviceKey);
            }
        }

        return cpfCnpjOrigem;
    }

    /// <summary>
    /// Converts the request DTOs into domain objects, inserts the user through the product's
    /// BoUsuario, and optionally sends the password-definition e-mail. Any exception, including one
    /// from enum conversion, is caught and returned as Sucesso = false without a CodigoUsuario.
    /// </summary>
    public async Task<ApiAcessoIncluirResponse> IncluirUsuario(ApiAcessoIncluirUsuarioRequest request)
    {
        try
        {
            // Defaults to an empty OrigemUsuario, so IncluirUsuario always receives a non-null
            // object even when the request has none.
            OrigemUsuario origemUsuario = new();
            if (request.OrigemUsuario != null)
            {
                // Each Tipo value is mapped back to TipoOrigem through
                // EnumUtil.GetEnumByDefaultValue. A null Origens list in the DTO yields a null
                // Origens here, not an empty list.
                origemUsuario = new OrigemUsuario
                {
                    LoginUsuario = request.OrigemUsuario?.LoginUsuario,
                    CodigoUsuario = request.OrigemUsuario?.CodigoUsuario ?? 0,
                    Origens = request.OrigemUsuario?.Origens?.Select(origemDto => new Origem
                    {
                        DescricaoResumida = origemDto.DescricaoResumida,
                        Codigo = origemDto.Codigo,
                        Descricao = origemDto.Descricao,
                        Tipo = (TipoOrigem)EnumUtil.GetEnumByDefaultValue(origemDto.Tipo, typeof(TipoOrigem))
                    }).ToList()
                };
            }


            // Without request groups an empty GruposUsuario is passed, never null.
            GruposUsuario gruposUsuario = new();
            if (request.GruposUsuario != null)
            {
                foreach (var item in request.GruposUsuario)
                {
                    gruposUsuario.Add(new GrupoUsuario
                    {
                        Auditoria = item.Auditoria,
                        CodigoGrupo = item.CodigoGrupo,
                        DireitosRotina = item.DireitosRotina,
                        NomeGrupo = item.NomeGrupo,
                        TipoAcesso = (TipoAcessoUsuario)EnumUtil.GetEnumByDefaultValue(item.TipoAcesso, typeof(TipoAcessoUsuario))
                    });
                }
            }

            // The request carries the product as a number, which is cast directly to TipoProduto
            // with no range check.
            var usuarioBll = new BoUsuario((TipoProduto)request.TipoProduto);

            var codUsuarioInserido = usuarioBll.IncluirUsuario(
                request.Login,
                request.Senha.ToSecureString(),
                request.NomeUsuario,
                request.CPF,
                request.DataNascimento,
                (TipoUsuario)request.TipoUsuario,
                (PerfilUsuario)request.PerfilUsuario,
                gruposUsuario,
                (TipoAcessoUsuario)request.TipoAcessoUsuario,
                request.Email,
                request.CodigoAlcada,
                request.ConsultaNaoPerturbeManual,
                request.ConsultaNaoPerturbeBase,
                request.CodigoExterno,
                request.VisualizacaoPropria,
                request.UsuarioCadastro,
                origemUsuario,
                request.BloqueiaIPAcesso);

            // A non-positive code counts as a failed insert even though no exception was thrown.
            if (codUsuarioInserido <= 0)
            {
                _logger.LogWarning("Erro na inclusão do usuário, não foi retornado id do usuario");
                return new ApiAcessoIncluirResponse
                {
                    CodigoUsuario = codUsuarioInserido,
                    Sucesso = false,
                    Validacao = "Erro na inclusão do usuário"
                };
            }

            // The user already exists from this point on, so every later branch reports Sucesso =
            // true. E-mail results only change the message.
            if (!request.PossuiEnvioEmailIncluirUsuario)
            {
                _logger.LogInformation("Usuário incluido com sucesso, sem envio de e-mail");
                return new ApiAcessoIncluirResponse
                {
                    CodigoUsuario = codUsuarioInserido,
                    Sucesso = true,
                    Validacao = "Usuário incluído com sucesso"
                };
            }

            var resultadoEmail = await usuarioBll.EnviarEmailInclusaoUsuario(
                                        request.NomeUsuario,
                                        request.DataNascimento,
                                        request.Login,
                                        request.CPF,
                                        request.Email,
                                        request.BaseUrl,
                                        request.CallbackUrl,
                                        request.TemplatePath,
                                        request.ImageContent);

            if (resultadoEmail.Enviado)
            {
                _logger.LogInformation("Usuário incluido com sucesso com envio de email para definição de senha");
                return new ApiAcessoIncluirResponse
                {
                    CodigoUsuario = codUsuarioInserido,
                    Sucesso = true,
                    Validacao = $"Usuário incluído com sucesso. Um e-mail de definição de senha foi enviado para o e-mail {request.Email}"
                };
            }
            else
            {
                // An e-mail failure is logged at information level and still returns success,
                // carrying the e-mail error text in Validacao.
                _logger.LogInformation("Usuário incluído com sucesso, porém ocorreu um erro ao enviar e-mail de definição de senha: {Mensagem}", resultadoEmail.Mensagem);
                return new ApiAcessoIncluirResponse
                {
                    CodigoUsuario = codUsuarioInserido,
                    Sucesso = true,
                    Validacao = $"Usuário incluído com sucesso, porém ocorreu um erro ao enviar e-mail de definição de senha: {resultadoEmail.Mensagem}"
                };
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Erro ao incluir usuário");
            return new ApiAcessoIncluirResponse
            {
                Sucesso = false,
                Validacao = $"Erro na inclusão do usuário: {ex.Message} - {ex.InnerException?.Message}"
            };
        }
    }

    /// <summary>
    /// True when the two lists share at least one exact string, compared with the default ordinal,
    /// case-sensitive string equality. An empty list on either side gives false.
    /// </summary>
    private bool ValidarCNPJOrigem(List<string> pListOrigem, List<string> pListCompare)
    {
        return pListOrigem.Intersect(pListCompare).Any();
    }

    /// <summary>
    /// Derives menu visibility from the products licensed for the configured client, reading only
    /// Sigla.Cliente. The FGTS sections are also hidden for one specific client value. The two
    /// access flags are set after the initializer because they depend on flags set inside it. For
    /// example, a client with only the FGTS back office gets ShowDivAcessoConsig = true while both
    /// consig front and back-office flags are false.
    /// </summary>
    public MenuModel GetAvailableModules(ConsultaUsuariosResponse usuarioLogado)
    {
        MenuModel menu = new()
        {
            ShowDivFrontConsig = Sigla.Cliente.PossuiProduto(ProdutoIXTEREN.FrontDevConsignado),
            ShowDivBackOfficeConsig = Sigla.Cliente.PossuiProduto(ProdutoIXTEREN.MotorBackOffice),
            ShowDivFrontCartao = Sigla.Cliente.PossuiProduto(ProdutoIXTEREN.FrontDevCartaoConsignado),
            ShowDivBackOfficeCartao = Sigla.Cliente.PossuiProduto(ProdutoIXTEREN.BackOfficeCartao),
            ShowDivFrontFGTS = Sigla.Cliente.PossuiProduto(ProdutoIXTEREN.FrontDevSaqueFGTS) && Sigla.Cliente != Sigla.Clientes.MelraVo,
            ShowDivBackOfficeFGTS = Sigla.Cliente.PossuiProduto(ProdutoIXTEREN.BackOfficeSaqueFGTS) && Sigla.Cliente != Sigla.Clientes.MelraVo,
            ShowDivComissoesConsig = Sigla.Cliente.PossuiProduto(ProdutoIXTEREN.ComissoesConsignado) || Sigla.Cliente.PossuiProduto(ProdutoIXTEREN.ComissoesSaqueFGTS),
            ShowDivComissoesCartao = Sigla.Cliente.PossuiProduto(ProdutoIXTEREN.ComissoesCartaoConsignado),
            ShowDivContabil = Sigla.Cliente.PossuiProduto(ProdutoIXTEREN.Contabil)
        };

        menu.ShowDivAcessoConsig = menu.ShowDivFrontConsig || menu.ShowDivBackOfficeConsig || menu.ShowDivFrontFGTS || menu.ShowDivBackOfficeFGTS;
        menu.ShowDivAcessoCartao = menu.ShowDivFrontCartao || menu.ShowDivBackOfficeCartao;

        return menu;
    }

    /// <summary>
    /// Merges the routines of all the user's groups within one product, keeping the first
    /// occurrence of each NomeRotina/NomeSistema pair. Example: if groups A and B both grant
    /// routine R of system S and A comes first, R appears once, as returned for A. Null or empty
    /// group results are skipped.
    /// </summary>
    public IEnumerable<IRotina> RetornarRotinasUsuario(TipoProduto pTipoProduto, Usuario pGruposUsuarios)
    {
        var listRotinas = new Rotinas();
        var boGrupoUsuario = new BoGrupoUsuario(pTipoProduto);

        foreach (var item in pGruposUsuarios.GruposUsuario)
        {
            var rotinasGrupo = boGrupoUsuario.ConsultarRotinasGrupoUsuario(item.CodigoGrupo);
            if (rotinasGrupo != null && rotinasGrupo.Count > 0)
            {
                foreach (var rotina in rotinasGrupo)
                {
                    if (!listRotinas.Exists(a => a.NomeRotina == rotina.NomeRotina && a.NomeSistema == rotina.NomeSistema))
                    {
                        listRotinas.Add(rotina);
                    }
                }
            }
        }

        return listRotinas;
    }

    /// <summary>
    /// Validates a password-reset token and, on success, returns the matching user. After the
    /// signature check, the payload is read as pipe-separated fields: login, birth-date ticks, CPF,
    /// e-mail and a timestamp in ticks. Every failure returns false with a user-facing message, and
    /// usuario may already be set when a later check fails. Any exception, such as a missing field
    /// or non-numeric ticks, becomes a generic message.
    /// </summary>
    public bool IsValidTokenResetPassword(string token, out string mensagemValidacao, out Usuario usuario)
    {
        usuario = null;
        mensagemValidacao = string.Empty;

        try
        {
            // The token arrives URL-encoded, so it is decoded before signature validation.
            token = WebUtility.UrlDecode(token);
            var layoutToken = new IXTEREN.Token.LayoutToken();
            if (!IXTEREN.Token.Token.ValidarToken(token, ref layoutToken, false))
            {
                mensagemValidacao = "Token inválido";
                return false;
            }

            string[] param = layoutToken.Mensagem.Split('|');

            // Login
            var login = param[0];
            if (string.IsNullOrEmpty(login))
            {
                mensagemValidacao = "Token inválido";
                return false;
            }

            var usuarios = ConsultarUsuariosLogin(login);

            if (usuarios == null || usuarios.Count() <= 0)
            {
                mensagemValidacao = "Login não encontrado";
                return false;
            }

            // Only the first product's record is checked. Records for the same login in later
            // products are ignored.
            usuario = usuarios.FirstOrDefault();

            // Data Nascimento
            var dtNasc = new DateTime(Convert.ToInt64(param[1]));
            // Field 1 holds DateTime ticks, and only the date parts are compared, so the time of
            // day on either side has no effect.
            if (dtNasc.Date.CompareTo(usuario.DataNascimento.Date) != 0)
            {
                mensagemValidacao = "Data de nascimento inválida";
                return false;
            }

            // Cpf do Usuario
            var cpf = param[2];
            if (string.IsNullOrEmpty(cpf) || !CpfCNPJ.ValidaCpfCNPJ(CpfCNPJ.TipoCPFCNPJ.CPF, Convert.ToDouble(cpf)) || !usuario.CPF.Trim().OnlyNumber().Equals(cpf))
            {
                mensagemValidacao = "Cpf inválido";
                return false;
            }

            // E-mail
            var email = param[3];
            if (string.IsNullOrEmpty(email) || usuario.Email != email)
            {
                mensagemValidacao = "E-mail inválido";
                return false;
            }

            if (!email.Trim().Equals(usuario.Email.Trim()))
            {
                mensagemValidacao = "O e-mail informado é diferento do cadastrado";
                return false;
            }

            // Validade do token em horas
            var expireToken = new DateTime(Convert.ToInt64(param[4]));

            // Field 4 ticks are compared with the current UTC time, and the token is rejected once
            // more than two hours have passed. Example: a 10:00 timestamp checked at 12:30 gives
            // 2.5 hours and "Token expirado". A timestamp in the future gives a negative
            // difference and passes.
            var diferenca = DateTime.Now.ToUniversalTime() - expireToken;
            if (diferenca.TotalHours > 2)
            {
                mensagemValidacao = "Token expirado";
                return false;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Erro inesperado durante validação do token");
            mensagemValidacao = "Ocorreu um erro inesperado durante a validação do token. Favor entrar em contato com o suporte.";
            return false;
        }

        return true;
    }
}
