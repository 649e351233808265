/*
 * Mutable access settings; the nullable counts may be unset, while the failed-attempt count and
 * first-access expiry always hold a value.
 */
namespace IXTEREN.Acesso.Interfaces
{
	public interface IParametrosAcesso
	{
		int? QuantidadeDiasInativacaoUsuario { get; set; }

		int? DiasExpiracaoSenha { get; set; }

		bool ExpiraSenhaPrimeiroAcesso { get; set; }

		int QuantidadeDeTentativasFalhas { get; set; }

		int? QuantidadeDeSenhasAnterioresAValidar { get; set; }
	}
}
