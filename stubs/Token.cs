// Stand-in for the maker's IXTEREN.Token library (SSO tokens, JWTs, TOTP for MFA and the licence
// check), which can't be had here. The signing key comes from IXTEREN.Stubs.Configuracao
// (IXTEREN_CHAVE_TOKEN). The licence check refuses every licence: no key exists for it here.
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using OtpNet;
using QRCoder;

namespace IXTEREN.Token
{
    /// <summary>What a valid token carries.</summary>
    public class LayoutToken
    {
        public string Usuario { get; set; }
        public string Mensagem { get; set; }
        public DateTime DataGeracao { get; set; }
    }

    /// <summary>A signed token for a login: Base64 of "login|message|ticks|HMAC-SHA256".</summary>
    public class Token
    {
        private readonly string _usuario;
        private readonly string _mensagem;

        public Token(string usuario) : this(usuario, string.Empty, string.Empty) { }

        public Token(string usuario, SecureString senha) : this(usuario, string.Empty, string.Empty) { }

        public Token(string usuario, string mensagem, string senha)
        {
            _usuario = usuario;
            _mensagem = mensagem ?? string.Empty;
        }

        public string TokenBase64 { get; private set; }

        public bool GerarToken()
        {
            if (string.IsNullOrEmpty(_usuario) || _usuario.Contains('|'))
                return false;
            var conteudo = $"{_usuario}|{Convert.ToBase64String(Encoding.UTF8.GetBytes(_mensagem))}|{DateTime.UtcNow.Ticks}";
            TokenBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(conteudo + "|" + Assinar(conteudo)));
            return true;
        }

        /// <summary>Checks the signature; with validarValidade, a token over 30 minutes old is refused.</summary>
        public static bool ValidarToken(string token, ref LayoutToken layoutToken, bool validarValidade)
        {
            try
            {
                var partes = Encoding.UTF8.GetString(Convert.FromBase64String(token)).Split('|');
                if (partes.Length != 4)
                    return false;
                var conteudo = string.Join("|", partes, 0, 3);
                if (!CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(Assinar(conteudo)), Encoding.UTF8.GetBytes(partes[3])))
                    return false;
                var geracao = new DateTime(long.Parse(partes[2]), DateTimeKind.Utc);
                if (validarValidade && DateTime.UtcNow - geracao > TimeSpan.FromMinutes(30))
                    return false;
                layoutToken ??= new LayoutToken();
                layoutToken.Usuario = partes[0];
                layoutToken.Mensagem = Encoding.UTF8.GetString(Convert.FromBase64String(partes[1]));
                layoutToken.DataGeracao = geracao;
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private static string Assinar(string conteudo)
        {
            using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(IXTEREN.Stubs.Configuracao.ChaveToken));
            return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(conteudo)));
        }
    }
}

namespace IXTEREN.Token.Infraestrutura
{
    public class TokenService
    {
        /// <summary>A JWT signed (HMAC-SHA256) with the configured key.</summary>
        public static string GenerateJwtToken(string appName, DateTime expiration, string login, IEnumerable<Claim> claims)
        {
            var chave = new SymmetricSecurityKey(SHA256.HashData(Encoding.UTF8.GetBytes(IXTEREN.Stubs.Configuracao.ChaveToken)));
            var todas = new List<Claim>(claims ?? Array.Empty<Claim>()) { new Claim(JwtRegisteredClaimNames.Sub, login) };
            var jwt = new JwtSecurityToken(appName, appName, todas, DateTime.UtcNow, expiration.ToUniversalTime(),
                new SigningCredentials(chave, SecurityAlgorithms.HmacSha256));
            return new JwtSecurityTokenHandler().WriteToken(jwt);
        }

        /// <summary>The licence server can't be had here: every licence is refused.</summary>
        public bool IsValidToken(string token, string issuer, bool validarValidade)
        {
            return false;
        }
    }

    /// <summary>TOTP (RFC 6238) secrets, their QR codes and code checks, for MFA.</summary>
    public static class MultiFactorToken
    {
        public static string GerarTokenCriptografado()
        {
            return Base32Encoding.ToString(KeyGeneration.GenerateRandomKey(20));
        }

        /// <summary>A PNG QR code, in Base64, of the otpauth URI an authenticator app reads.</summary>
        public static string GenerateQRCode(string secretKey, string issuer, string conta)
        {
            var uri = $"otpauth://totp/{Uri.EscapeDataString(issuer)}:{Uri.EscapeDataString(conta ?? string.Empty)}?secret={secretKey}&issuer={Uri.EscapeDataString(issuer)}";
            using var gerador = new QRCodeGenerator();
            using var dados = gerador.CreateQrCode(uri, QRCodeGenerator.ECCLevel.Q);
            return Convert.ToBase64String(new PngByteQRCode(dados).GetGraphic(10));
        }

        public static bool ValidarToken(string secretKey, string codigo, int janela = 1)
        {
            if (string.IsNullOrWhiteSpace(secretKey) || string.IsNullOrWhiteSpace(codigo))
                return false;
            var totp = new Totp(Base32Encoding.ToBytes(secretKey));
            return totp.VerifyTotp(codigo.Trim(), out _, new VerificationWindow(janela, janela));
        }
    }
}
