/*
 * Decides whether two-factor authentication applies, creates a secret with its QR code, and checks
 * tokens through MultiFactorToken. Setup stores nothing; the secret is saved only when
 * ValidateToken succeeds with persistir true, through BoUsuario.Gravar2FAUsuario.
 */
using System;
using IXTEREN.Padrao.Modelos;
using IXTEREN.Token.Infraestrutura;
using IXTEREN.Acesso.BLL;
using IXTEREN.Acesso.DML;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace IXTEREN.Acesso.Services
{
    public class MultiFactorAuthService : IMultiFactorAuthService
    {
        private readonly BaseAppSettings _appSettings;
        private readonly ILogger<MultiFactorAuthService> _logger;
        public MultiFactorAuthService(IOptions<BaseAppSettings> appSettings, ILogger<MultiFactorAuthService> logger)
        {
            // A missing options object fails construction, but a null logger is accepted here.
            _appSettings = appSettings?.Value ?? throw new ArgumentNullException(nameof(appSettings));
            _logger = logger;
        }

        public bool UsaTwoFactor()
        {
            // MFA is off whenever Ambiente equals "DEV" exactly, even with the feature on; the
            // comparison is case-sensitive.
            return Funcionalidades.PossuiMFA && _appSettings.Ambiente != "DEV";
        }

        public bool IsMFAFeatureEnabled() => UsaTwoFactor();

        /// <summary>
        /// Forwards to the static method with its default, so calls through the interface always
        /// persist the secret on success.
        /// </summary>
        bool IMultiFactorAuthService.ValidateToken(ValidateRequest request) => ValidateToken(request);

        /// <summary>
        /// The user's own AutenticaMFA flag decides this, independent of UsaTwoFactor.
        /// </summary>
        public bool RequerMfa(Usuario usuario)
        {
            if (usuario == null)
                throw new ArgumentNullException(nameof(usuario));

            return usuario.AutenticaMFA;
        }

        /// <summary>
        /// The e-mail serves only for logging and as the account label in the QR code.
        /// </summary>
        public SetupResponse Setup(string userEmail)
        {
            _logger.LogInformation("Setup MFA e-mail: {Email}", userEmail);

            var secretKey = MultiFactorToken.GerarTokenCriptografado();

            _logger.LogDebug("Setup MFA e-mail: {Email} Token gerado", userEmail);

            return new SetupResponse
            {
                SecretKey = secretKey,
                QrCodeBase64 = MultiFactorToken.GenerateQRCode(secretKey, $"WebAppAcesso", userEmail)
            };
        }
        public static bool ValidateToken(ValidateRequest request, bool persistir = true)
        {
            var isValid = MultiFactorToken.ValidarToken(request.SecretKey, request.Token, 1);

            if (isValid && persistir) {
                // The numeric Ambiente is cast to TipoProduto to pick which product's user data
                // receives the secret.
                new BLL.BoUsuario((DML.TiposAcesso.TipoProduto)request.Ambiente).Gravar2FAUsuario(request.UsuarioCodigo, request.SecretKey);
            }

            return isValid;
        }
    }
}
