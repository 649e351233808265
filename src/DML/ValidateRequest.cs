/*
 * Plain data holder grouping a token and secret key with integer UsuarioCodigo and Ambiente
 * values.
 */
namespace IXTEREN.Acesso.DML
{
    public class ValidateRequest
    {
        public string Token { get; set; }
        public string SecretKey { get; set; }
        public int UsuarioCodigo { get; set; }
        public int Ambiente { get; set; }
    }
}
