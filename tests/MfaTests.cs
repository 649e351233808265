/*
 * Tests the service MultiFactorAuthService and the BLL one, aliased MfaBll, for TOTP setup, code
 * validation, and whether MFA applies. Setup gives a Base32 secret and a QR image. ValidateToken
 * with the current code stores that secret on the user named by UsuarioCodigo and Ambiente, unless
 * the code is wrong or persistir is false. Codes are computed here with OtpNet from the same
 * secret, and stored secrets are read back through BoUsuario.
 */
using System;
using IXTEREN.Acesso.BLL;
using IXTEREN.Acesso.DML;
using IXTEREN.Acesso.Services;
using IXTEREN.Padrao.Modelos;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using OtpNet;
using Xunit;
using static IXTEREN.Acesso.DML.TiposAcesso;
using MfaBll = IXTEREN.Acesso.BLL.Services.MultiFactorAuthService;

namespace IXTEREN.Acesso.Tests
{
    /// <summary>The only class that changes Funcionalidades.PossuiMFA; it puts it back.</summary>
    public class MfaTests
    {
        private const TipoProduto Produto = TipoProduto.EmprestimoConsignado;

        private static IOptions<BaseAppSettings> Ambiente(string ambiente) => Options.Create(new BaseAppSettings { Ambiente = ambiente });

        private static MultiFactorAuthService Servico(string ambiente = "PRD") =>
            new MultiFactorAuthService(Ambiente(ambiente), NullLogger<MultiFactorAuthService>.Instance);

        /// <summary>
        /// OtpNet's Totp with its default settings gives the six-digit code for the current time
        /// step.
        /// </summary>
        private static string CodigoAtual(string segredo) => new Totp(Base32Encoding.ToBytes(segredo)).ComputeTotp();

        /// <summary>
        /// Shifts the current code by half the range, so the result always differs from it: 123456
        /// becomes 623456 and 700000 becomes 200000.
        /// </summary>
        private static string CodigoErrado(string segredo) => ((int.Parse(CodigoAtual(segredo)) + 500000) % 1000000).ToString("D6");

        private static (int Codigo, string Login) NovoUsuario()
        {
            var login = Dados.NovoLogin();
            return (Dados.IncluirUsuario(Produto, login), login);
        }

        private static string SegredoGravado(string login) => new BoUsuario(Produto).ConsultarUsuario_Login(login).MFASecretKey;

        /// <summary>
        /// Checks that the decoded image starts with the PNG file signature.
        /// </summary>
        private static void AssertQrPng(string base64)
        {
            var png = Convert.FromBase64String(base64);
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, png[..4]);
        }

        [Fact]
        public void SetupEValidateToken_ComoIMultiFactorAuthService_GravaOSegredoDoUsuario()
        {
            var (codigo, login) = NovoUsuario();
            IMultiFactorAuthService mfa = Servico();

            var setup = mfa.Setup(login.ToLower() + "@teste.com");
            // Ambiente carries the product as an int, and together with UsuarioCodigo it picks the
            // user whose secret is stored.
            var valido = mfa.ValidateToken(new ValidateRequest
            {
                SecretKey = setup.SecretKey, Token = CodigoAtual(setup.SecretKey), UsuarioCodigo = codigo, Ambiente = (int)Produto
            });

            Assert.True(valido);
            AssertQrPng(setup.QrCodeBase64);
            Assert.Equal(setup.SecretKey, SegredoGravado(login));
        }

        [Fact]
        public void SetupEValidateToken_ServicoDaBLL_GravaOSegredoEDevolveFalsoParaCodigoErrado()
        {
            var (codigo, login) = NovoUsuario();
            var mfa = new MfaBll(Ambiente("PRD"), NullLogger<MfaBll>.Instance);
            var setup = mfa.Setup(login.ToLower() + "@teste.com");
            var pedido = new ValidateRequest { SecretKey = setup.SecretKey, UsuarioCodigo = codigo, Ambiente = (int)Produto };

            pedido.Token = CodigoErrado(setup.SecretKey);
            // A wrong code returns false and leaves the stored secret empty.
            Assert.False(MfaBll.ValidateToken(pedido));
            Assert.True(string.IsNullOrEmpty(SegredoGravado(login)));

            pedido.Token = CodigoAtual(setup.SecretKey);
            Assert.True(MfaBll.ValidateToken(pedido));
            AssertQrPng(setup.QrCodeBase64);
            Assert.Equal(setup.SecretKey, SegredoGravado(login));
        }

        [Fact]
        public void ValidateToken_CodigoErradoOuSemPersistir_NaoGravaOSegredo()
        {
            var (codigo, login) = NovoUsuario();
            var segredo = Servico().Setup("x@teste.com").SecretKey;
            var pedido = new ValidateRequest { SecretKey = segredo, UsuarioCodigo = codigo, Ambiente = (int)Produto };

            pedido.Token = CodigoErrado(segredo);
            Assert.False(MultiFactorAuthService.ValidateToken(pedido));
            pedido.Token = CodigoAtual(segredo);
            // With persistir set to false, a valid code is accepted but not stored, so the secret
            // stays empty.
            Assert.True(MultiFactorAuthService.ValidateToken(pedido, persistir: false));

            Assert.True(string.IsNullOrEmpty(SegredoGravado(login)));
        }

        [Fact]
        public void RequerMfa_SegueOIndicadorDoUsuarioERecusaNulo()
        {
            var comMfa = Dados.NovoLogin();
            var semMfa = Dados.NovoLogin();
            Dados.IncluirUsuario(Produto, comMfa, autenticaMFA: true);
            Dados.IncluirUsuario(Produto, semMfa);
            var bo = new BoUsuario(Produto);

            // RequerMfa follows the autenticaMFA flag given when the user was included. A null
            // user throws ArgumentNullException.
            Assert.True(Servico().RequerMfa(bo.ConsultarUsuario_Login(comMfa)));
            Assert.False(Servico().RequerMfa(bo.ConsultarUsuario_Login(semMfa)));
            Assert.Throws<ArgumentNullException>(() => Servico().RequerMfa(null));
        }

        [Fact]
        public void UsaTwoFactor_SegueAChaveMfaEDesligaEmDev()
        {
            // Checks that both services and IsMFAFeatureEnabled agree for one environment, then
            // returns their common answer.
            bool Ambos(string ambiente)
            {
                var usaTwoFactor = Servico(ambiente).UsaTwoFactor();
                Assert.Equal(usaTwoFactor, new MfaBll(Ambiente(ambiente), NullLogger<MfaBll>.Instance).UsaTwoFactor());
                Assert.Equal(usaTwoFactor, ((IMultiFactorAuthService)Servico(ambiente)).IsMFAFeatureEnabled());
                return usaTwoFactor;
            }

            // PossuiMFA is static, so its value is held in antes and restored in finally even when
            // an assert fails.
            var antes = Funcionalidades.PossuiMFA;
            try
            {
                Funcionalidades.PossuiMFA = true;
                // With PossuiMFA set, PRD uses two-factor and DEV does not. With it cleared, PRD
                // does not use it either.
                Assert.True(Ambos("PRD"));
                Assert.False(Ambos("DEV"));
                Funcionalidades.PossuiMFA = false;
                Assert.False(Ambos("PRD"));
            }
            finally
            {
                Funcionalidades.PossuiMFA = antes;
            }
        }
    }
}
