/*
 * Authenticates a login by loading all user records linked to it and validating each one through a
 * `BoLogin` built for that record's product type. It returns the records that passed together with
 * per-product error messages. After authentication it generates a redirect token for the user,
 * URL-encodes it, and appends it to the configured front-end or back-office URL of the requested
 * product. Every product URL is read from the `BaseAppSettings` captured in the constructor.
 */
#region Imports

using System;
using System.Linq;
using System.Security;
using System.Web;
using IXTEREN.Acesso.BLL;
using IXTEREN.Acesso.Interfaces;
using IXTEREN.Clientes;
using IXTEREN.Padrao.Exceptions;
using IXTEREN.Padrao.Interfaces;
using IXTEREN.Padrao.Modelos;
using IXTEREN.Token;
using IXTEREN.Util;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using IXTEREN.Acesso.DML;

#endregion

namespace IXTEREN.Acesso.Services;
internal class LoginService : ILoginService, IScoped
{
    #region Fields

    private readonly IUsuarioService _usuarioService;
    private readonly ILogger<LoginService> _logger;
    private readonly BaseAppSettings _appSettings;
    private readonly IMultiFactorAuthService _mfaService;

    #endregion

    #region Constructors

    public LoginService(IUsuarioService usuarioService, ILogger<LoginService> logger, IOptions<BaseAppSettings> appSettings, IMultiFactorAuthService multiFactorAuthService)
    {
        _usuarioService = usuarioService;
        _logger = logger;
        _appSettings = appSettings.Value;
        _mfaService = multiFactorAuthService;
    }

    #endregion Constructors

    #region Public methods

    /// <summary>
    /// Throws `NotFoundException` when the login has no user records. Otherwise it returns normally
    /// even if every record fails, so callers must check whether `Usuarios` is empty.
    /// </summary>
    public AuthenticationResult Authenticate(string login, SecureString password, string ipUsuario)
    {

        var usuarios = _usuarioService.ConsultarUsuariosLogin(login);

        // validar usuário
        if (usuarios == null || usuarios.Count() <= 0)
            throw new NotFoundException($"Usuário {login} não encontrado");

        var authResult = new AuthenticationResult(login);

        // A single login can map to several records, one per product, and each is validated on its
        // own. Passing one product therefore grants access only to the records that passed.
        foreach (var usuario in usuarios)
        {
            var bol = new BoLogin(usuario.TipoProduto, _appSettings);
            if (!bol.ValidarUsuario(ipUsuario, usuario, password, "AppAcesso/Account", out string ValidationError))
            {

                // Only the first error for a product type is kept. For example, two failing
                // records with the same `TipoProduto` produce one dictionary entry, and skipping
                // the check would make `Add` throw on the duplicate key.
                if (!authResult.ValidationErrors.ContainsKey(usuario.TipoProduto))
                    authResult.ValidationErrors.Add(usuario.TipoProduto, ValidationError);
            }
            else
            {
                authResult.Usuarios.Add(usuario);
                continue;
            }
        }

        return authResult;
    }

    /// <summary>
    /// Returns null when the token cannot be generated, whether `GerarToken` reports false or
    /// throws. Returns an empty string when the product has no configured URL.
    /// </summary>
    public string GeraUrlRedirecionamentoComToken(string loginUsuario, ProdutoIXTEREN produtoOrigem)
    {
        _logger.LogDebug("Redirecionar Usuario {Usu} - Produto: {Produto}", loginUsuario, produtoOrigem);
        var token = new Token.Token(loginUsuario);
        try
        {
            if (!token.GerarToken())
            {
                _logger.LogWarning("Impossível de gerar token de redirecionamento para o usuário {Usu}", loginUsuario);
                return null;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Erro ao gerar token de redirecionamento para o usuário {Usu}", loginUsuario);
            return null;
        }

        // Base64 text can contain '+', '/' and '=', which would be misread in a query string.
        // Encoding keeps the token intact.
        var encodedToken = HttpUtility.UrlEncode(token.TokenBase64);
        _logger.LogWarning("Token gerado com sucesso, redirecionando usuario {Usu} para produto {Produto}", loginUsuario, produtoOrigem);

        return GetProdutoUrl(produtoOrigem, encodedToken);
    }

    #endregion Public methods

    #region Private methods

    /// <summary>
    /// Maps each product to its URL setting, and any unlisted product falls back to `UrlMenu`.
    /// </summary>
    private string GetProdutoUrl(ProdutoIXTEREN produtoIXTEREN, string encodedToken)
    {
        string url = string.Empty;
        switch (produtoIXTEREN)
        {
            case ProdutoIXTEREN.CARTAO:
                url = _appSettings.UrlFrontCartao;
                break;
            case ProdutoIXTEREN.CONSIGNADO:
                url = _appSettings.UrlFrontConsig;
                break;
            case ProdutoIXTEREN.FGTS:
                url = _appSettings.UrlFrontFgts;
                break;
            case ProdutoIXTEREN.CARTAO_BACK:
                url = _appSettings.UrlBackCartao;
                break;
            case ProdutoIXTEREN.CONSIGNADO_BACK:
                url = _appSettings.UrlBackConsig;
                break;
            case ProdutoIXTEREN.FGTS_BACK:
                url = _appSettings.UrlBackFgts;
                break;
            // Commission settings are tried in order and the first non-empty one is used. For
            // example, if `UrlAppComissoes` and `URL_Comissoes` are empty but `UrlComissoesCartao`
            // is set, the card commission URL is returned.
            case ProdutoIXTEREN.COMISSÕES:
                url = _appSettings.UrlAppComissoes;

                if (string.IsNullOrEmpty(url))
                    url = _appSettings.URL_Comissoes;
                if (string.IsNullOrEmpty(url))
                    url = _appSettings.UrlComissoesCartao;
                if (string.IsNullOrEmpty(url))
                    url = _appSettings.UrlComissoesConsig;
                if (string.IsNullOrEmpty(url))
                    url = _appSettings.UrlComissoesFgts;
                break;
            case ProdutoIXTEREN.CONTABIL:
                url = _appSettings.UrlAppContabil;
                break;
            default:
                url = _appSettings.UrlMenu;
                break;
        }

        // An empty string here distinguishes a missing URL setting from a token failure, which
        // returns null.
        if (string.IsNullOrEmpty(url))
        {
            _logger.LogWarning("Não foi possível encontrar a URL do produto {Produto}", produtoIXTEREN.ToString());
            return string.Empty;
        }

        _logger.LogDebug("URL do produto {Produto} encontrada URL -> '{Url}'", produtoIXTEREN.ToString(), url);

        // The token goes in as a query parameter alongside a fixed token type. For example, base
        // URL "app/inicio" with token "ab%2B" gives "app/inicio?tokentp=bpotoken&token=ab%2B".
        return url + "?tokentp=bpotoken&token=" + encodedToken;
    }

    #endregion Private methods
}
