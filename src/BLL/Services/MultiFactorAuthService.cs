/*
 * Enrolls users in multi-factor authentication and confirms the enrollment. Setup returns a new
 * secret together with a base64 QR code for it, and ValidateToken checks a code against that
 * secret, saving it for the user only on success. Setup must run first so that the client holds
 * the secret it later sends back.
 */
using System;
using IXTEREN.Token.Infraestrutura;
using IXTEREN.Padrao.Modelos;
using IXTEREN.Acesso.DML;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;

namespace IXTEREN.Acesso.BLL.Services
{
    public class MultiFactorAuthService
    {
        private readonly BaseAppSettings _appSettings;
        private readonly ILogger<MultiFactorAuthService> _logger;

        public MultiFactorAuthService(IOptions<BaseAppSettings> appSettings, ILogger<MultiFactorAuthService> logger)
        {
            _appSettings = appSettings?.Value ?? throw new ArgumentNullException(nameof(appSettings));
            _logger = logger;
        }
        /// <summary>
        /// True only when the feature flag is on and Ambiente is not "DEV".
        /// </summary>
        public bool UsaTwoFactor() => Funcionalidades.PossuiMFA && _appSettings.Ambiente != "DEV";

        public SetupResponse Setup(string userEmail)
        {
            _logger.LogInformation("Setup MFA e-mail: {Email}", userEmail);

            var token = MultiFactorToken.GerarTokenCriptografado();
            _logger.LogDebug("Setup MFA e-mail: {Email} Token gerado", userEmail);

            return new SetupResponse
            {
                SecretKey = token,
                QrCodeBase64 = MultiFactorToken.GenerateQRCode(token, "WebAppAcesso", userEmail)
            };
        }

        public static bool ValidateToken(ValidateRequest request)
        {

            if (MultiFactorToken.ValidarToken(request.SecretKey, request.Token))
            {
                // Saving happens only after a valid code, so an unconfirmed secret is never
                // stored; Ambiente is cast to the product type.
                new BoUsuario((TiposAcesso.TipoProduto)request.Ambiente).Gravar2FAUsuario(request.UsuarioCodigo, request.SecretKey);

                return true; // ✅ Token válido
            }

            return false; // ❌ Token inválido
        }
    }
}
