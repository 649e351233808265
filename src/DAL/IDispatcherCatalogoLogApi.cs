/*
 * Internal data-access contract for the API log catalog, keyed by application id. It reads the
 * catalog with or without obsolete entries, ensures the application exists, and saves rules with
 * their previous key. It changes a rule's level or status, replaces its alias, product and
 * integration links, and records a finished sync with version and hash.
 */
using System.Collections.Generic;
using IXTEREN.Acesso.DML;

namespace IXTEREN.Acesso.DAL
{
	internal interface IDispatcherCatalogoLogApi
	{
		CatalogoLogApi Consultar(string applicationId, bool incluirObsoletas);
		void AlterarNivel(string applicationId, string ruleKey, int nivel, string usuario);
		void GarantirAplicacao(string applicationId);
		void SalvarRegra(string applicationId, string ruleKeyAnterior, RegraPublicadaLogApi regra);
		void SubstituirRelacionamentos(string applicationId, string ruleKey, IReadOnlyCollection<string> aliases, IReadOnlyCollection<int> produtos, IReadOnlyCollection<int> integracoes);
		void AlterarStatus(string applicationId, string ruleKey, string status);
		void FinalizarSincronizacao(string applicationId, string versaoCatalogo, string hashCatalogo);
	}
}
