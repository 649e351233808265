/*
 * Plain data holder pairing a secret key string with a Base64 QR code string.
 */
namespace IXTEREN.Acesso.DML
{
    public class SetupResponse
    {
        public string SecretKey { get; set; }
        public string QrCodeBase64 { get; set; }
    }
}
