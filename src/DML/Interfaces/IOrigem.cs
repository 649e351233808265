/*
 * Internal read-only view of an origin: code, descriptions, combined code and description, and
 * type.
 */
using static IXTEREN.Acesso.DML.TiposAcesso;

namespace IXTEREN.Acesso.DML.Interfaces
{
	internal interface IOrigem
	{
		string Codigo { get; }

		string Descricao { get; }

		string DescricaoResumida { get; }

		string CodigoEDescricao { get; }

		TipoOrigem Tipo { get; }
	}
}
