/*
 * Validates and revokes central sessions by two routes. Revocation by product type delegates to
 * BoSessaoAcesso. The alias-based methods instead call stored procedures directly through a
 * BaseTabelas bound to the given alias, passing DALDados when it has been set. Every public
 * validation method ends in ValidarSessaoPorAliasCore, which reads the first returned row and
 * accepts it when a VALIDA or IS_VALID column reads as true. Exceptions are caught, logged and
 * turned into false, so callers cannot tell a failure from a rejected session.
 */
using System;
using System.Data;
using IXTEREN.Acesso.DAL;
using static IXTEREN.Acesso.DML.TiposAcesso;
using IXTEREN.Dados;
using Newtonsoft.Json;
using NLog;

namespace IXTEREN.Acesso.BLL
{
    /// <summary>
    /// Revoga sessoes centrais do usuario no AppAcesso e registra os logouts nas proprias
    /// tabelas de sessao dos produtos.
    /// </summary>
    public class BoSessaoAcessoCentral
    {
        /// <summary>
        /// The revoke procedure receives login and reason; the validate procedure receives login,
        /// session id, version and an "S"/"N" MFA flag, in that order.
        /// </summary>
        private const string PROC_SESSAO_REVOGAR_LOGIN = "IXTEREN_SP_BPOACE_SESSAO_REVOGAR_LOGIN_V1";
        private const string PROC_SESSAO_VALIDAR = "IXTEREN_SP_BPOACE_SESSAO_VALIDAR_V1";

        private readonly ILogger _logger;

        /// <summary>
        /// Optional data access object; when it is null, each alias call builds BaseTabelas from
        /// the alias alone.
        /// </summary>
        public IDALDados DALDados { get; set; }

        public BoSessaoAcessoCentral()
        {
            _logger = LogManager.GetCurrentClassLogger();
        }

        public bool RevogarSessoesDoLogin(TipoProduto pTipoAcessoProduto, string pLogin, string pMotivo)
        {
            if (string.IsNullOrWhiteSpace(pLogin))
            {
                _logger.Warn("Nao foi possivel revogar sessoes do acesso central. Login invalido.");
                return false;
            }

            try
            {
                var boSessao = new BoSessaoAcesso(pTipoAcessoProduto);
                // The login is trimmed and a blank reason replaced before delegating.
                // BoSessaoAcesso is created inside the try, so a failure building its dispatcher
                // is also logged and returns false.
                return boSessao.RevogarSessoesDoLogin(pLogin.Trim(), NormalizarMotivo(pMotivo));
            }
            catch (Exception ex)
            {
                _logger.Error(
                    ex,
                    "Erro ao revogar sessoes do acesso central. Produto: {Produto}, Login: {Login}",
                    pTipoAcessoProduto,
                    pLogin);

                return false;
            }
        }

        /// <summary>
        /// Mantido por compatibilidade com chamadas antigas. Internamente usa o mesmo caminho
        /// direto IXTEREN_* do produto, sem depender de conexao fixa no AppAcesso.config.
        /// </summary>
        public bool RevogarSessoesDoLoginPorAlias(string pAliasSessaoAcessoCentral, string pLogin, string pMotivo)
        {
            if (string.IsNullOrWhiteSpace(pAliasSessaoAcessoCentral))
            {
                _logger.Warn("Nao foi possivel revogar sessoes do acesso central. Alias invalido.");
                return false;
            }

            if (string.IsNullOrWhiteSpace(pLogin))
            {
                _logger.Warn("Nao foi possivel revogar sessoes do acesso central. Login invalido.");
                return false;
            }

            try
            {
                // Positional parameters for the revoke procedure: the trimmed login, then the
                // normalized reason.
                var parametros = new object[]
                {
                    pLogin.Trim(),
                    NormalizarMotivo(pMotivo)
                };

                // The trimmed alias selects the connection; when DALDados is set, it is passed in
                // alongside the alias.
                var baseTabelas = DALDados != null
                    ? new BaseTabelas(DALDados, pAliasSessaoAcessoCentral.Trim())
                    : new BaseTabelas(pAliasSessaoAcessoCentral.Trim());

                // GravarRegistro's boolean result is returned as is.
                return baseTabelas.GravarRegistro(
                    PROC_SESSAO_REVOGAR_LOGIN,
                    ref parametros);
            }
            catch (Exception ex)
            {
                _logger.Error(
                    ex,
                    "Erro ao revogar sessoes do acesso central. Alias: {Alias}, Login: {Login}",
                    pAliasSessaoAcessoCentral,
                    pLogin);

                return false;
            }
        }

        /// <summary>
        /// Assinatura especifica usada por portais com banco/login proprio, ex.:
        /// bancodedados=IXTEREN.Dados.Correspondente.O, login=AppMsEvidenciaPortalLogin.D.
        /// Nao usa Database padrao do AppAcesso quando DALDados nao foi informado.
        /// </summary>
        public bool ValidarSessaoPorAlias(
            string pAliasSessaoAcessoCentral,
            string pLogin,
            Guid pSessaoId,
            int pVersaoSessao,
            bool pExigirMfaValidado)
        {
            // Forwards unchanged to the five-argument ValidarSessao.
            return ValidarSessao(
                pAliasSessaoAcessoCentral,
                pLogin,
                pSessaoId,
                pVersaoSessao,
                pExigirMfaValidado);
        }

        /// <summary>
        /// Alias mais explicito para validacao direta em portais centrais/produto.
        /// </summary>
        public bool ValidarSessaoCentral(
            string pAliasSessaoAcessoCentral,
            string pLogin,
            Guid pSessaoId,
            int pVersaoSessao,
            bool pExigirMfaValidado)
        {
            // Forwards unchanged to the five-argument ValidarSessao.
            return ValidarSessao(
                pAliasSessaoAcessoCentral,
                pLogin,
                pSessaoId,
                pVersaoSessao,
                pExigirMfaValidado);
        }

        public bool ValidarSessao(
            string pAliasSessaoAcessoCentral,
            string pLogin,
            Guid pSessaoId,
            int pVersaoSessao,
            bool pExigirMfaValidado)
        {
            return ValidarSessaoPorAliasCore(
                pAliasSessaoAcessoCentral,
                pLogin,
                pSessaoId,
                pVersaoSessao,
                pExigirMfaValidado);
        }

        /// <summary>
        /// Sobrecarga de compatibilidade para portais antigos que nao passam MFA.
        /// Usa exigirMfaValidado = true por padrao.
        /// </summary>
        public bool ValidarSessao(
            string pAliasSessaoAcessoCentral,
            string pLogin,
            Guid pSessaoId,
            int pVersaoSessao)
        {
            // Passes true as the MFA requirement, which reaches the procedure as "S".
            return ValidarSessaoPorAliasCore(
                pAliasSessaoAcessoCentral,
                pLogin,
                pSessaoId,
                pVersaoSessao,
                true);
        }

        private bool ValidarSessaoPorAliasCore(
            string pAliasSessaoAcessoCentral,
            string pLogin,
            Guid pSessaoId,
            int pVersaoSessao,
            bool pExigirMfaValidado)
        {
            // Invalid input returns false without logging, unlike the exception path below.
            if (string.IsNullOrWhiteSpace(pAliasSessaoAcessoCentral) ||
                string.IsNullOrWhiteSpace(pLogin) ||
                pSessaoId == Guid.Empty ||
                pVersaoSessao <= 0)
            {
                return false;
            }

            try
            {
                var parametros = new object[]
                {
                    pLogin.Trim(),
                    pSessaoId,
                    pVersaoSessao,
                    pExigirMfaValidado ? "S" : "N"
                };

                var baseTabelas = DALDados != null
                    ? new BaseTabelas(DALDados, pAliasSessaoAcessoCentral.Trim())
                    : new BaseTabelas(pAliasSessaoAcessoCentral.Trim());

                var dataSet = baseTabelas.ObterRegistros(
                    PROC_SESSAO_VALIDAR,
                    ref parametros);

                // A missing dataset, table or row means invalid. Only the first row of the first
                // table is read, and any further rows are ignored.
                if (dataSet == null ||
                    dataSet.Tables.Count == 0 ||
                    dataSet.Tables[0].Rows.Count == 0)
                {
                    return false;
                }

                var row = dataSet.Tables[0].Rows[0];

                // Either column name is accepted; a row that has neither column, or where both
                // read false, is invalid.
                return LerBoolean(row, "VALIDA") ||
                       LerBoolean(row, "IS_VALID");
            }
            catch (Exception ex)
            {
                _logger.Error(
                    ex,
                    "Erro ao validar sessao central do AppAcesso. Alias: {Alias}, Login: {Login}, Sessao: {Sessao}, Versao: {Versao}",
                    pAliasSessaoAcessoCentral,
                    pLogin,
                    pSessaoId,
                    pVersaoSessao);

                return false;
            }
        }

        /// <summary>
        /// Reads a flag column leniently. A missing column, null or DBNull give false, and a bool
        /// is used as is. Anything else is converted to text and counts as true only when it is
        /// "1", "S" or "TRUE", ignoring case. An int 1 or "s" is therefore true, while "0", "N" or
        /// "Y" are false.
        /// </summary>
        private static bool LerBoolean(DataRow row, string columnName)
        {
            if (!row.Table.Columns.Contains(columnName))
            {
                return false;
            }

            var value = row[columnName];

            if (value == null || value == DBNull.Value)
            {
                return false;
            }

            if (value is bool b)
            {
                return b;
            }

            var text = Convert.ToString(value);

            return text == "1" ||
                   string.Equals(text, "S", StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(text, "TRUE", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A null, empty or whitespace reason becomes "Logout explicito"; any other reason is
        /// trimmed, so "  timeout " becomes "timeout".
        /// </summary>
        private static string NormalizarMotivo(string pMotivo)
        {
            if (!string.IsNullOrWhiteSpace(pMotivo))
            {
                return pMotivo.Trim();
            }

            return "Logout explicito";
        }
    }
}
