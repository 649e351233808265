/*
 * Wraps the session stored procedures that open, validate, mark MFA on, revoke and purge access
 * sessions, passing positional object arrays and reading only the first result row. Opening a
 * session and marking MFA run through ExecutarEmTransacao, which puts a fresh dispatcher inside a
 * transactional one. Validation, revocation and purging call the table access directly. Result
 * rows are mapped with TryGetValue, so a missing or unparsable column falls back to a caller value
 * or default instead of throwing. Booleans are sent as "S"/"N" strings and read back through
 * ConvertToBool.
 */
using System;
using System.Data;
using IXTEREN.Acesso.DML;

namespace IXTEREN.Acesso.DAL
{
	internal class DispatcherSessaoAcesso : DispatcherBaseJD
	{
		/// <summary>Procedure responsável por abrir ou substituir a sessão ativa do usuário.</summary>
		private const string PROC_SESSAO_UPSERT = "IXTEREN_SP_BPOACE_SESSAO_UPSERT_V1";

		/// <summary>Procedure responsável por validar se a sessão ainda é válida.</summary>
		private const string PROC_SESSAO_VALIDAR = "IXTEREN_SP_BPOACE_SESSAO_VALIDAR_V1";

		/// <summary>Procedure responsável por atualizar o status de MFA validado em uma sessão.</summary>
		private const string PROC_SESSAO_MFA_VALIDAR = "IXTEREN_SP_BPOACE_SESSAO_MFA_VALIDAR_V1";

		/// <summary>Procedure responsável por revogar a sessão atual.</summary>
		private const string PROC_SESSAO_REVOGAR = "IXTEREN_SP_BPOACE_SESSAO_REVOGAR_V1";

		/// <summary>Procedure responsável por revogar todas as sessões do login.</summary>
		private const string PROC_SESSAO_REVOGAR_LOGIN = "IXTEREN_SP_BPOACE_SESSAO_REVOGAR_LOGIN_V1";

		/// <summary>Procedure responsável por remover sessões expiradas.</summary>
		private const string PROC_SESSAO_LIMPAR_EXPIRADAS = "IXTEREN_SP_BPOACE_SESSAO_LIMPAR_EXPIRADAS_V1";

		public DispatcherSessaoAcesso(TiposAcesso.TipoProduto pTipoAcessoProduto) : base(pTipoAcessoProduto) { }

		public SessaoAcessoAtiva AbrirOuSubstituirSessao(
				string login,
				bool mfaValidado,
				string ipOrigem,
				string userAgent,
				string origem,
				int ttlMinutos)
		{
			// The id is generated before the transaction starts, so the procedure receives this
			// value and the same value is the fallback if the returned row lacks SESSAO_ID.
			var sessaoId = Guid.NewGuid();

			return ExecutarEmTransacao(dsp => dsp.AbrirOuSubstituirSessaoCore(
					login,
					sessaoId,
					mfaValidado,
					ipOrigem,
					userAgent,
					origem,
					ttlMinutos));
		}

		private SessaoAcessoAtiva AbrirOuSubstituirSessaoCore(
				string login,
				Guid sessaoId,
				bool mfaValidado,
				string ipOrigem,
				string userAgent,
				string origem,
				int ttlMinutos)
		{
			// The order of the elements is positional. The login is trimmed, so " abc " is sent as
			// "abc".
			var parametros = new object[]
			{
				login?.Trim(),
				sessaoId,
				mfaValidado ? "S" : "N",
				ipOrigem,
				userAgent,
				origem,
				ttlMinutos
			};

			var ds = AcessoTabelasJD.ObterRegistros(PROC_SESSAO_UPSERT, ref parametros);

			// An empty result is treated as a failure and throws, so ExecutarEmTransacao rolls
			// back instead of committing.
			if ((ds == null) ||
				(ds.Tables.Count == 0) ||
				(ds.Tables[0].Rows.Count == 0))
			{
				throw new InvalidOperationException(
						"A procedure IXTEREN_SP_BPOACE_SESSAO_UPSERT_V1 não retornou a sessão ativa criada.");
			}

			return PreencherSessao(ds.Tables[0].Rows[0], login, sessaoId, mfaValidado, ttlMinutos);
		}

		private static SessaoAcessoAtiva PreencherSessao(
				DataRow dr,
				string login,
				Guid sessaoId,
				bool mfaValidado,
				int ttlMinutos)
		{
			var sessao = new SessaoAcessoAtiva();

			// Each field prefers the row's value and uses the third argument when the column is
			// missing, null or fails to parse.
			sessao.Login = dr.TryGetValue("USLOGIN", v => Convert.ToString(v), login?.Trim() ?? string.Empty);
			sessao.SessaoId = dr.TryGetValue("SESSAO_ID", ParseGuid, sessaoId);
			// A missing or null version becomes 1, not the 0 that ConvertToInt would return,
			// because TryGetValue returns the fallback before calling the parser.
			sessao.VersaoSessao = dr.TryGetValue("VERSAO_SESSAO", ConvertToInt, 1);
			sessao.MfaValidado = dr.TryGetValue("MFA_VALIDADO", ConvertToBool, mfaValidado);
			sessao.DataCriacao = dr.TryGetValue("DT_CRIACAO", v => Convert.ToDateTime(v), DateTime.UtcNow);
			sessao.DataAtualizacao = dr.TryGetValue("DT_ULT_ATUALIZACAO", v => Convert.ToDateTime(v), DateTime.UtcNow);
			// Without DT_EXPIRACAO the expiry is computed locally: a ttlMinutos of 30 gives the
			// current UTC time plus 30 minutes.
			sessao.ExpiraEm = dr.TryGetValue("DT_EXPIRACAO", v => Convert.ToDateTime(v), DateTime.UtcNow.AddMinutes(ttlMinutos));
			sessao.SubstituiuSessaoAnterior = dr.TryGetValue("SUBSTITUIU_SESSAO_ANTERIOR", ConvertToBool, false);
			sessao.Revogada = dr.TryGetValue("REVOGADA", ConvertToBool, false);
			sessao.MotivoRevogacao = dr.TryGetValue("MOTIVO_REVOGACAO", v => Convert.ToString(v) ?? string.Empty, string.Empty);

			return sessao;
		}

		public bool ValidarSessao(
				string login,
				Guid sessaoId,
				int versaoSessao,
				bool exigirMfaValidado)
		{
			var parametros = new object[]
			{
				login?.Trim(),
				sessaoId,
				versaoSessao,
				exigirMfaValidado ? "S" : "N"
			};

			var ds = AcessoTabelasJD.ObterRegistros(PROC_SESSAO_VALIDAR, ref parametros);

			// When no row comes back, the session is reported invalid rather than raising an
			// error.
			if ((ds == null) ||
				(ds.Tables.Count == 0) ||
				(ds.Tables[0].Rows.Count == 0))
			{
				return false;
			}

			var dr = ds.Tables[0].Rows[0];

			var valida = dr.TryGetValue("VALIDA", ConvertToBool, false);

			// IS_VALID is read only when VALIDA is absent or false, so either column name can
			// carry the result.
			if (!valida)
				valida = dr.TryGetValue("IS_VALID", ConvertToBool, false);

			return valida;
		}

		public bool MarcarMfaValidado(
				string login,
				Guid sessaoId,
				int versaoSessao)
		{
			// The update runs through the same transactional wrapper as session opening: it
			// commits on success and rolls back if an exception is thrown.
			return ExecutarEmTransacao(dsp => dsp.MarcarMfaValidadoCore(login, sessaoId, versaoSessao));
		}

		private bool MarcarMfaValidadoCore(
				string login,
				Guid sessaoId,
				int versaoSessao)
		{
			var parametros = new object[]
			{
				login?.Trim(),
				sessaoId,
				versaoSessao
			};

			return AcessoTabelasJD.GravarRegistro(PROC_SESSAO_MFA_VALIDAR, ref parametros);
		}

		public bool RevogarSessao(
				string login,
				Guid sessaoId,
				string motivo)
		{
			var parametros = new object[]
			{
				login?.Trim(),
				sessaoId,
				motivo
			};

			return AcessoTabelasJD.GravarRegistro(PROC_SESSAO_REVOGAR, ref parametros);
		}

		public bool RevogarSessoesDoLogin(
				string login,
				string motivo)
		{
			var parametros = new object[]
			{
				login?.Trim(),
				motivo
			};

			return AcessoTabelasJD.GravarRegistro(PROC_SESSAO_REVOGAR_LOGIN, ref parametros);
		}

		public void LimparExpiradas()
		{
			// The call takes no parameters, and the procedure's result is not read, so callers get
			// no count of removed sessions.
			var parametros = Array.Empty<object>();
			AcessoTabelasJD.ExecutarRequisicao(PROC_SESSAO_LIMPAR_EXPIRADAS, ref parametros);
		}

		private static Guid ParseGuid(object value)
		{
			// A non-GUID string makes Guid.Parse throw. TryGetValue catches the exception and
			// returns the generated id instead.
			return Guid.Parse(Convert.ToString(value));
		}

		private static int ConvertToInt(object value)
		{
			if ((value == null) || (value == DBNull.Value))
				return 0;

			return Convert.ToInt32(value);
		}

		private static bool ConvertToBool(object value)
		{
			if (value is bool bValue)
				return bValue;

			if ((value == null) || (value == DBNull.Value))
				return false;

			var sValue = Convert.ToString(value);

			// Only exact-case matches count, except "true", which ignores case. "S" and "True"
			// give true, while "s" or "sim" give false.
			return sValue == "S" ||
						 sValue == "1" ||
						 sValue == "SIM" ||
						 sValue == "TRUE" ||
						 sValue == "VERDADEIRO" ||
						 sValue.Equals("true", StringComparison.OrdinalIgnoreCase);
		}

		private T ExecutarEmTransacao<T>(Func<DispatcherSessaoAcesso, T> action)
		{
			// A new DispatcherSessaoAcesso is registered with the transactional dispatcher and
			// handed to action, so the Core method runs on that instance rather than on this one.
			var dsp = new DispatcherTransacionalJD(_tipoProdutoAcesso);
			var dspSessao = new DispatcherSessaoAcesso(_tipoProdutoAcesso);

			dsp.AddDispatcher(dspSessao);

			dsp.BeginTrans();
			try
			{
				var ret = action(dspSessao);
				dsp.Commit();
				return ret;
			}
			catch
			{
				// Any exception triggers a rollback and is rethrown unchanged. On success, the
				// commit happens before the result is returned.
				dsp.Rollback();
				throw;
			}
		}
	}
}
