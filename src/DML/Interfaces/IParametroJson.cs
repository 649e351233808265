/*
 * Exposes a routine name and a Base64Json string, both read-only.
 */
namespace IXTEREN.Acesso.DML.Interfaces
{
    public interface IParametroJson
    {
        string NomeRotina { get; }
        string Base64Json { get; }
    }
}
