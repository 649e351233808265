/*
 * Read-only description of one routine parameter: routine, sequence number, name, description,
 * content and system.
 */
using IXTEREN.Util.DML;

namespace IXTEREN.Acesso.DML.Interfaces
{
	public interface IParametroRotina
	{
		string NomeRotina { get; }

		int NumeroSequencial { get; }

		string NomeParametro { get; }

		string DescricaoParametro { get; }

		string Conteudo { get; }

		TiposSistema Sistema { get; }
	}
}
