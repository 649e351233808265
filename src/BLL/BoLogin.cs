/*
 * Handles login for one product type: it checks a user's credentials, licence, origin, status and
 * IP, and builds redirect URLs that carry a token for single sign-on between products. Each public
 * ValidarUsuario overload runs a fixed chain of private checks. Every check returns false and
 * fills pErro, except BloqueiaIPUsuario, which returns true when access must be refused. Only when
 * every check passes does AtualizarUsuario write the IP log and the last access, and reactivate
 * the user. The redirect methods generate a token, URL-encode its Base64 form and add it to the
 * URL of the target product, which comes from IConfigAmbiente. ValidarTokenIxteren reads a token
 * of that kind back and returns its user.
 */
using IXTEREN.Acesso.DAL;
using IXTEREN.Acesso.DML;
using static IXTEREN.Acesso.DML.TiposAcesso;
using IXTEREN.Acesso.Interfaces;
using IXTEREN.Clientes;
using IXTEREN.Padrao.Exceptions;
using IXTEREN.Padrao.Interfaces;
using IXTEREN.Token;
using IXTEREN.Token.Infraestrutura;
using IXTEREN.Util.Helpers;
using NLog;
using System;
using System.Security;
using System.Web;

namespace IXTEREN.Acesso.BLL
{
    public class BoLogin
    {
        /// <summary>
        /// Passed on to every business object and dispatcher this class creates, so all of them
        /// work against the same product.
        /// </summary>
        private readonly TipoProduto _tipoAcessoProduto;
        private readonly BoUsuario _boUsuario;
        /// <summary>
        /// Read once in the constructor, so a change saved to the access parameters later is not
        /// seen by this instance.
        /// </summary>
        private readonly IParametrosAcesso _parametros;
        private readonly DispatcherLogin _dispatcherLogin;
        private readonly ILogger _logger;
        /// <summary>
        /// Stays null when the one-argument constructor is used, and then GetProdutoUrl skips its
        /// switch and returns an empty string for every product.
        /// </summary>
        private readonly IConfigAmbiente _configAmbiente;

        public BoLogin(TipoProduto pTipoAcessoProduto)
        {
            _tipoAcessoProduto = pTipoAcessoProduto;
            _boUsuario = new BoUsuario(_tipoAcessoProduto);
            _parametros = BoParametrosAcesso
                .Create(pTipoAcessoProduto)
                .Consultar();
            _dispatcherLogin = new DispatcherLogin(_tipoAcessoProduto);
            _logger = LogManager.GetCurrentClassLogger();
        }

        /// <summary>
        /// Runs the one-argument constructor first and then adds the environment configuration,
        /// which only the product URL lookup needs.
        /// </summary>
        public BoLogin(TipoProduto pTipoAcessoProduto, IConfigAmbiente configAmbiente)
            : this(pTipoAcessoProduto)
        {
            _configAmbiente = configAmbiente;
        }

        [Obsolete("Não usar returnUrl")]
        public string GeraUrlRedirecionamentoComToken(string loginUsuario, string returnUrl)
        {
            // Passes returnUrl straight on as the destination, so it behaves exactly like
            // GeraUrlRedirecionamentoSso.
            return GeraUrlRedirecionamentoSso(loginUsuario, returnUrl);
        }

        /// <summary>
        /// If the token fails, whether GerarToken returns false or throws, the destination is
        /// returned without a token, so the caller still redirects but the target has no SSO
        /// credential.
        /// </summary>
        public string GeraUrlRedirecionamentoSso(string loginUsuario, string urlDestino)
        {
            _logger.Debug("Redirecionar Usuario {Usu} por SSO para URL: {URL}", loginUsuario, urlDestino);
            
            // The password is passed as null, so the token is built from the login alone.
            var tokenIxteren = new Token.Token(loginUsuario, (SecureString)null);

            try
            {
                if (!tokenIxteren.GerarToken())
                {
                    _logger.Warn("Impossível de gerar token de redirecionamento para o usuário {Usu}", loginUsuario);
                    return urlDestino;
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Erro ao gerar token de redirecionamento para o usuário {Usu}", loginUsuario);
                return urlDestino;
            }

            var encodedToken = HttpUtility.UrlEncode(tokenIxteren.TokenBase64); 

            _logger.Info("Token SSO gerado com sucesso. Usuario: {Usu}; Destino: {Url}", loginUsuario, urlDestino);

            // The query string is added without checking urlDestino, so a destination that already
            // has a "?" ends up with two.
            return $"{urlDestino}?tokentp=bpotoken&token={encodedToken}";
        }

        /// <summary>
        /// Shortcut with no session data, so the URL never gets the ixteren_sid and ixteren_sver
        /// parameters.
        /// </summary>
        public string GeraUrlRedirecionamentoComToken(string loginUsuario, ProdutoIXTEREN produtoOrigem)
        {
            return GeraUrlRedirecionamentoComToken(loginUsuario, produtoOrigem, null, null);
        }

        /// <summary>
        /// Unlike the SSO variant, a token failure returns null here, while a missing product URL
        /// gives an empty string from GetProdutoUrl, so callers must treat both null and empty as
        /// "no redirect".
        /// </summary>
        public string GeraUrlRedirecionamentoComToken(
            string loginUsuario,
            ProdutoIXTEREN produtoOrigem,
            Guid? sessaoId,
            int? versaoSessao)
        {
            _logger.Debug("Redirecionar Usuario {Usu} - Produto: {Produto}", loginUsuario, produtoOrigem);
            
            var tokenIxteren = new Token.Token(loginUsuario, (SecureString)null);

            try
            {
                if (!tokenIxteren.GerarToken())
                {
                    _logger.Warn("Impossível de gerar token de redirecionamento para o usuário {Usu}", loginUsuario);
                    return null;
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Erro ao gerar token de redirecionamento para o usuário {Usu}", loginUsuario);
                return null;
            }

            var encodedToken = HttpUtility.UrlEncode(tokenIxteren.TokenBase64);

            _logger.Info("Token SSO gerado com sucesso. Usuario: {Usu}; Produto: {Produto}", loginUsuario, produtoOrigem);

            return GetProdutoUrl(produtoOrigem, encodedToken, sessaoId, versaoSessao);
        }

        /// <summary>
        /// Picks the configured URL for the product, with UrlMenu for any product not listed, and
        /// adds the token parameters. The session parameters are added only when both values are
        /// present and meaningful. For example, a non-empty Guid with version 2 adds
        /// "&amp;ixteren_sid=" and the hyphenated "D" form of the Guid, then "&amp;ixteren_sver=2".
        /// An empty Guid, or a version of 0 or less, adds neither.
        /// </summary>
        private string GetProdutoUrl(ProdutoIXTEREN produtoIXTEREN, string encodedToken, Guid? sessaoId = null, int? versaoSessao = null)
        {
            var urlProduto = string.Empty;

            // This if guards only the switch. With no configuration urlProduto stays empty and the
            // empty check below returns string.Empty.
            if (_configAmbiente != null)
            switch (produtoIXTEREN)
            {
                case ProdutoIXTEREN.Cartao:
                    urlProduto = _configAmbiente.UrlFrontCartao;
                    break;
                case ProdutoIXTEREN.Consignado:
                    urlProduto = _configAmbiente.UrlFrontConsig;
                    break;
                case ProdutoIXTEREN.FGTS:
                    urlProduto = _configAmbiente.UrlFrontFgts;
                    break;
                case ProdutoIXTEREN.BackCartao:
                    urlProduto = _configAmbiente.UrlBackCartao;
                    break;
                case ProdutoIXTEREN.BackConsignado:
                    urlProduto = _configAmbiente.UrlBackConsig;
                    break;
                case ProdutoIXTEREN.BackFgts:
                    urlProduto = _configAmbiente.UrlBackFgts;
                    break;
                case ProdutoIXTEREN.Comissoes:
                    urlProduto = GetUrlComissoes();
                    break;
                case ProdutoIXTEREN.AppContabil:
                    urlProduto = _configAmbiente.UrlAppContabil;
                    break;
                default:
                    urlProduto = _configAmbiente.UrlMenu;
                    break;
            }

            // An unset URL makes the method return an empty string and not a URL with only a query
            // string.
            if (string.IsNullOrEmpty(urlProduto))
            {
                _logger.Warn("Não foi possível encontrar a URL do produto {Produto}", produtoIXTEREN.ToString());
                return string.Empty;
            }

            _logger.Debug("URL do produto {Produto} encontrada URL -> '{Url}'", produtoIXTEREN.ToString(), urlProduto);

            var redirectUrl = $"{urlProduto}?tokentp=bpotoken&token={encodedToken}";
            if (sessaoId.HasValue
                && sessaoId.Value != Guid.Empty
                && versaoSessao.HasValue
                && versaoSessao.Value > 0)
            {
                redirectUrl +=
                    $"&ixteren_sid={HttpUtility.UrlEncode(sessaoId.Value.ToString("D"))}" +
                    $"&ixteren_sver={versaoSessao.Value}";
            }

            return redirectUrl;
        }

        /// <summary>
        /// Reached only from the switch above, so _configAmbiente is non-null here. The client's
        /// own product picks the URL first, with Cartao checked before FGTS and Consignado as the
        /// last choice. If that entry is empty, the fallbacks are tried in this order:
        /// UrlAppComissoes, URL_Comissoes, then the three product-specific URLs. The last one is
        /// returned even when it is empty.
        /// </summary>
        private string GetUrlComissoes()
        {
            var urlProduto = string.Empty;

            if (Sigla.Cliente.PossuiProduto(ProdutoIXTEREN.Cartao))
                urlProduto = _configAmbiente.UrlComissoesCartao;
            else if (Sigla.Cliente.PossuiProduto(ProdutoIXTEREN.FGTS))
                urlProduto = _configAmbiente.UrlComissoesFgts;
            else
                urlProduto = _configAmbiente.UrlComissoesConsig;

            if (!string.IsNullOrEmpty(urlProduto))
                return urlProduto;

            if (!string.IsNullOrEmpty(_configAmbiente.UrlAppComissoes))
                return _configAmbiente.UrlAppComissoes;

            if (!string.IsNullOrEmpty(_configAmbiente.URL_Comissoes))
                return _configAmbiente.URL_Comissoes;

            if (!string.IsNullOrEmpty(_configAmbiente.UrlComissoesCartao))
                return _configAmbiente.UrlComissoesCartao;

            if (!string.IsNullOrEmpty(_configAmbiente.UrlComissoesConsig))
                return _configAmbiente.UrlComissoesConsig;

            return _configAmbiente.UrlComissoesFgts;
        }

        /// <summary>
        /// The token is unescaped before validation because it may arrive still percent-encoded
        /// from the redirect query string. usuario is assigned only on success, and an invalid
        /// token throws MsgWarningException, so the caller never gets a false result.
        /// </summary>
        public void ValidarTokenIxteren(string token, out string usuario)
        {
            var layoutToken = new LayoutToken();

            var valido = Token.Token.ValidarToken(Uri.UnescapeDataString(token), ref layoutToken, false);
            if (valido)
            {
                _logger.Debug("Token de redirecionamento valido. Usuario: {Usuario}", layoutToken.Usuario);
                usuario = layoutToken.Usuario;
                return;
            }

            _logger.Warn("Token de redirecionamento invalido.");
            throw new MsgWarningException("Token de redirecionamento inválido.");
        }

        [Obsolete("Utilizar GetUrlRedirecionamentoLoginAcesso passando o ProdutoIxteren")]
        public static string GetUrlRedirecionamentoAcesso(string urlAcesso, string urlOrigem)
        {
            // Decoding before encoding means an origin that arrives already encoded is not encoded
            // twice. Both "a%2Fb" and "a/b" become "a%2Fb".
            return urlAcesso.TrimEnd('/') + "/Account/Login?ReturnUrl=" +
                   HttpUtility.UrlEncode(HttpUtility.UrlDecode(urlOrigem));
        }

        /// <summary>
        /// For example, urlAcesso "x/" and ProdutoIXTEREN.Cartao give
        /// "x/Account/Login?produtoOrigem=Cartao", because the enum is written by its name.
        /// </summary>
        public static string GetUrlRedirecionamentoLoginAcesso(string urlAcesso, ProdutoIXTEREN produtoIXTEREN)
        {
            // A barra final de urlAcesso e a barra inicial do caminho são removidas e unidas por uma única barra.
            var urlAcessoWithoutLastSlash = urlAcesso.TrimEnd('/');
            var endOfUrl = "/Account/Login".TrimStart('/');

            return $"{urlAcessoWithoutLastSlash}/{endOfUrl}?produtoOrigem={produtoIXTEREN}";
        }

        /// <summary>
        /// Check for login by CPF and birth date, with no password. The licence is checked first,
        /// then CPF and birth date must match exactly, then origin, status and IP. The first
        /// failure stops the chain with its message in pErro.
        /// </summary>
        public bool ValidarUsuario(string pIP, Usuario pUsuario, string pCPF, DateTime pDataNascimento, string pOrigem,
            out string pErro)
        {
            if (!ValidarLicenca(out pErro))
                return false;

            if (!ValidarCPFNascimento(pUsuario, pCPF, pDataNascimento, out pErro))
                return false;

            if (!ValidarOrigemUsuario(pUsuario, out pErro))
                return false;

            if (!ValidarStatus(pUsuario, out pErro, pIP))
                return false;

            if (BloqueiaIPUsuario(pUsuario, pIP, out pErro))
                return false;

            AtualizarUsuario(pUsuario, pIP, pOrigem);
            return true;
        }

        /// <summary>
        /// Looks the user up by login first, so an unknown login fails with "Usuário inválido!" and
        /// pUsuario is null. It then hands over to the overload that takes a Usuario.
        /// </summary>
        public bool ValidarUsuario(string pIP, string pLogin, string pCPF, DateTime pDataNascimento, string pOrigem,
            out Usuario pUsuario, out string pErro)
        {
            if (!ValidarLoginUsuario(pLogin, out pErro, out pUsuario))
                return false;

            if (!ValidarLicenca(out pErro))
                return false;

            return ValidarUsuario(pIP, pUsuario, pCPF, pDataNascimento, pOrigem, out pErro);
        }

        /// <summary>
        /// Same chain as the CPF variant but with no identity data check. It fits callers that have
        /// already authenticated the user some other way.
        /// </summary>
        public bool ValidarUsuario(string pIP, Usuario pUsuario, string pOrigem, out string pErro)
        {
            if (!ValidarLicenca(out pErro))
                return false;

            if (!ValidarOrigemUsuario(pUsuario, out pErro))
                return false;

            if (!ValidarStatus(pUsuario, out pErro, pIP))
                return false;

            if (BloqueiaIPUsuario(pUsuario, pIP, out pErro))
                return false;

            AtualizarUsuario(pUsuario, pIP, pOrigem);
            return true;
        }

        public bool ValidarUsuario(string pIP, string pLogin, string pOrigem, out Usuario pUsuario, out string pErro)
        {
            if (!ValidarLoginUsuario(pLogin, out pErro, out pUsuario))
                return false;

            if (!ValidarLicenca(out pErro))
                return false;

            return ValidarUsuario(pIP, pUsuario, pOrigem, out pErro);
        }

        /// <summary>
        /// Check for login with a password. The failure count is read before the password is
        /// compared, so a user already over the limit is blocked even with the right password. A
        /// wrong password adds one to the count that the next attempt reads.
        /// </summary>
        public bool ValidarUsuario(string pIP, Usuario pUsuario, SecureString pSenha, string pOrigem, out string pErro)
        {
            if (!ValidarLicenca(out pErro))
                return false;

            if (!ValidarFalhaLogin(pUsuario.Login, pIP, out pErro))
                return false;

            if (!ValidarSenha(pUsuario, pSenha, out pErro))
                return false;

            if (!ValidarOrigemUsuario(pUsuario, out pErro))
                return false;

            if (!ValidarStatus(pUsuario, out pErro, pIP))
                return false;

            if (BloqueiaIPUsuario(pUsuario, pIP, out pErro))
                return false;

            AtualizarUsuario(pUsuario, pIP, pOrigem);
            return true;
        }

        public bool ValidarUsuario(string pIP, string pLogin, SecureString pSenha, string pOrigem, out Usuario pUsuario,
            out string pErro)
        {
            if (!ValidarLoginUsuario(pLogin, out pErro, out pUsuario))
                return false;

            if (!ValidarLicenca(out pErro))
                return false;

            return ValidarUsuario(pIP, pUsuario, pSenha, pOrigem, out pErro);
        }

        /// <summary>
        /// Static and side-effect free. It returns false if either argument is null. A user who has
        /// never changed the password must change it when ExpiraSenhaPrimeiroAcesso is set. Without
        /// DiasExpiracaoSenha nothing expires, and otherwise a missing change date or an expired
        /// password requires a change.
        /// </summary>
        public static bool UsuarioLogadoExigeAlteracaoSenha(Usuario pUsuario, IParametrosAcesso pParametrosAcesso)
        {
            if (pUsuario == null || pParametrosAcesso == null)
                return false;

            if (pParametrosAcesso.ExpiraSenhaPrimeiroAcesso && !pUsuario.UltimaAlteracaoSenha.HasValue)
                return true;

            if (!pParametrosAcesso.DiasExpiracaoSenha.HasValue)
                return false;

            return !pUsuario.UltimaAlteracaoSenha.HasValue ||
                   SenhaExpirada(pParametrosAcesso, pUsuario.UltimaAlteracaoSenha.Value);
        }

        /// <summary>
        /// With QuantidadeDeTentativasFalhas of 3, a stored count of 3 still passes and 4 blocks,
        /// because the comparison is strictly greater. Going over the limit also sets the user to
        /// Bloqueado, as well as failing this attempt.
        /// </summary>
        private bool ValidarFalhaLogin(string pLogin, string pIP, out string pErro)
        {
            var tentativasLogin = _dispatcherLogin.ConsultarFalhasLogin(pLogin);

            pErro = string.Empty;

            if (tentativasLogin > _parametros.QuantidadeDeTentativasFalhas)
            {
                pErro = "Tentativas de login excedidas";
                _logger.Warn("Tentativas de login excedidas para {Login} ({IP})", pLogin, pIP);
                _boUsuario.AlterarStatus(pLogin, TipoSituacao.Bloqueado, pIP);
            }

            return string.IsNullOrEmpty(pErro);
        }

        private bool ValidarLoginUsuario(string pLogin, out string pErro, out Usuario pUsuario)
        {
            pUsuario = _boUsuario.ConsultarUsuario_Login(pLogin);
            if (pUsuario == null)
            {
                pErro = "Usuário inválido!";
                return false;
            }

            pErro = string.Empty;
            return true;
        }

        private bool ValidarOrigemUsuario(Usuario pUsu, out string pErro)
        {
            pErro = string.Empty;

            // Master users skip the origin check, so they can log in even when their origin is
            // inactive.
            if (pUsu.TipoUsuario != TipoUsuario.Master)
                if (!_boUsuario.ValidarOrigemAtiva(pUsu.Login))
                {
                    pErro = "Origem do usuário não está ativa. Contate o administrador do sistema!";
                    return false;
                }

            return true;
        }

        private bool ValidarStatus(Usuario pUsuario, out string pErro, string pIP)
        {
            pErro = string.Empty;

            // Reativar overrides the Ativo flag, letting a user marked for reactivation through
            // both this check and automatic inactivation. AtualizarUsuario then sets such a user
            // back to Ativo.
            if (!pUsuario.Ativo && pUsuario.Status != TipoSituacao.Reativar)
            {
                pErro = "Usuário inativo!";
                return false;
            }

            if (pUsuario.Status != TipoSituacao.Reativar)
            {
                var qtdeDiasInativUsuario = _parametros.QuantidadeDiasInativacaoUsuario;
                // All three conditions must hold: a configured limit, a recorded last access
                // (DateTime.MinValue means never, and is skipped), and elapsed days at or above
                // the limit. With a limit of 30, a last access 30.5 days ago inactivates the user
                // and stores Inativo.
                if (qtdeDiasInativUsuario.HasValue)
                    if (pUsuario.UltimoAcesso > DateTime.MinValue)
                        if (DateTime.Now.Subtract(pUsuario.UltimoAcesso).TotalDays >= qtdeDiasInativUsuario)
                        {
                            pErro = "Usuário inativado automaticamente!";
                            _boUsuario.AlterarStatus(pUsuario.Login, TipoSituacao.Inativo, pIP);
                            return false;
                        }
            }

            return true;
        }

        private bool ValidarSenha(Usuario pUsuario, SecureString pSenha, out string pErro)
        {
            // Compares the stored value with the plain text of the SecureString. On a mismatch it
            // adds one to the failure counter that ValidarFalhaLogin reads.
            if (pUsuario.Senha != pSenha.ToPlainString())
            {
                _dispatcherLogin.IncrementarFalhaLogin(pUsuario.Login);
                pErro = "Senha inválida!";
                return false;
            }

            pErro = string.Empty;
            return true;
        }

        private static bool ValidarCPFNascimento(Usuario pUsuario, string pCPF, DateTime pNascimento, out string pErro)
        {
            // Both fields must match exactly. The CPF comparison is ordinal string equality and
            // the birth date comparison includes any time part.
            if (pUsuario.CPF != pCPF || pUsuario.DataNascimento != pNascimento)
            {
                pErro = "Dados do usuário não conferem!";
                return false;
            }

            pErro = string.Empty;
            return true;
        }

        /// <summary>
        /// A client without a licence passes this check. Only when PossuiLicenca reports one must
        /// it validate through TokenService, and a rejected licence blocks every ValidarUsuario
        /// overload.
        /// </summary>
        private static bool ValidarLicenca(out string pErro)
        {
            pErro = string.Empty;

            string licenca;
            var possuiLicenca = Sigla.Cliente.PossuiLicenca(out licenca);
            if (!possuiLicenca)
                return true;

            var valido = new Token.Infraestrutura.TokenService().IsValidToken(licenca, "IXTEREN.Token", true);
            if (!valido)
            {
                pErro = "Licença inválida! Entre em contato com o administrador do sistema.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs only after every check has passed. The order matters: the IP log and last-access
        /// date are written first, then a Reativar user is set to Ativo. That step also stops the
        /// next ValidarStatus from treating the user as still pending reactivation.
        /// </summary>
        private void AtualizarUsuario(Usuario pUsuario, string pIP, string pOrigem)
        {
            IncluiLogIP(pUsuario.Login, pIP, pOrigem);
            _boUsuario.AtualizarUltimoAcesso(pUsuario.Login, DateTime.Now);
            if (pUsuario.Status == TipoSituacao.Reativar)
                _boUsuario.AlterarStatus(pUsuario.Login, TipoSituacao.Ativo, pIP);
        }

        private void IncluiLogIP(string pLogin, string pIP, string pOrigem)
        {
            var dispatcher = new DispatcherLogin(_tipoAcessoProduto);
            dispatcher.IncluirLog(pLogin, pIP, pOrigem);
        }

        /// <summary>
        /// Returns true to block. Users without BloqueiaIPAcesso are never blocked. Otherwise the
        /// IP is allowed only when ObterIPsAcesso returns at least one entry for it, and a null or
        /// empty result blocks it with a message that names the IP.
        /// </summary>
        private bool BloqueiaIPUsuario(Usuario pUsuario, string pIP, out string pErro)
        {
            pErro = string.Empty;

            if (!pUsuario.BloqueiaIPAcesso)
                return false;

            var boIPsAcesso = new BoIPsAcesso(_tipoAcessoProduto);
            var ips = boIPsAcesso.ObterIPsAcesso(pIP);

            if (ips == null || ips.Count < 1)
            {
                pErro = "IP ('" + pIP + "') não autorizado! Contate o administrador do sistema!";
                _logger.Warn(pErro);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The expiry is compared with DateTime.Today, so with 90 days a change made exactly 90
        /// days ago at midnight is still valid, and one made 91 days ago has expired.
        /// </summary>
        private static bool SenhaExpirada(IParametrosAcesso parametrosAcesso, DateTime ultimaAlteracaoSenha)
        {
            if (!parametrosAcesso.DiasExpiracaoSenha.HasValue)
                return false;

            var diasExpiracao = Convert.ToInt32(parametrosAcesso.DiasExpiracaoSenha);

            return ultimaAlteracaoSenha.AddDays(diasExpiracao) < DateTime.Today;
        }
    }
}
