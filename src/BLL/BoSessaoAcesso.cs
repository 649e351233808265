/*
 * Business layer over DispatcherSessaoAcesso for opening, validating, MFA-marking, revoking and
 * purging login sessions, identified by login, session id and version. One dispatcher is built in
 * the constructor for the product type and reused by every method. Most methods reject bad
 * arguments with a warning and false before reaching the dispatcher, while opening a session
 * throws instead. Dispatcher results are returned unchanged, and MarcarMfaValidado also uses its
 * result to choose which log entry to write.
 */
using System;
using IXTEREN.Acesso.DAL;
using IXTEREN.Acesso.DML;
using static IXTEREN.Acesso.DML.TiposAcesso;
using NLog;


namespace IXTEREN.Acesso.BLL
{
    public class BoSessaoAcesso
    {
        private readonly TipoProduto _tipoAcessoProduto;
        private readonly DispatcherSessaoAcesso _dispatcherSessaoAcesso;
        private readonly ILogger _logger;

        public BoSessaoAcesso(TipoProduto pTipoAcessoProduto)
        {
            _tipoAcessoProduto = pTipoAcessoProduto;
            _dispatcherSessaoAcesso = new DispatcherSessaoAcesso(pTipoAcessoProduto);
            _logger = LogManager.GetCurrentClassLogger();
        }

        /// <summary>
        /// A blank login throws ArgumentException rather than returning. A ttlMinutos of zero or
        /// less falls back to the 20-minute default, so -5 becomes 20.
        /// </summary>
        public SessaoAcessoAtiva AbrirOuSubstituirSessao(
            string login,
            bool mfaValidado,
            string ipOrigem,
            string userAgent,
            string origem,
            int ttlMinutos = 20)
        {
            if (string.IsNullOrWhiteSpace(login))
            {
                throw new ArgumentException("O login não pode ser vazio.", nameof(login));
            }

            if (ttlMinutos <= 0)
            {
                ttlMinutos = 20;
            }

            var sessao = _dispatcherSessaoAcesso.AbrirOuSubstituirSessao(
                login,
                mfaValidado,
                ipOrigem,
                userAgent,
                origem,
                ttlMinutos);

            // Logged from the returned session's fields, so the id, version and MFA flag shown are
            // what the dispatcher returned, not the inputs.
            _logger.Info(
                "Sessão de login aberta/substituída. Login: {Login}, Sid: {Sessao}, Versao: {Versao}, MFA: {MfaValidado}",
                sessao.Login,
                sessao.SessaoId,
                sessao.VersaoSessao,
                sessao.MfaValidado);

            return sessao;
        }

        public bool ValidarSessao(
            string login,
            Guid sessaoId,
            int versaoSessao,
            bool exigirMfaValidado)
        {
            // Rejects a blank login, Guid.Empty, or a version of zero or less with a warning and
            // false, without querying the dispatcher.
            if (string.IsNullOrWhiteSpace(login) || sessaoId == Guid.Empty || versaoSessao <= 0)
            {
                _logger.Warn(
                    "Tentativa de validação de sessão com parâmetros inválidos. Login: {Login}, Sessao: {Sessao}, Versao: {Versao}",
                    login,
                    sessaoId,
                    versaoSessao);

                return false;
            }

            return _dispatcherSessaoAcesso.ValidarSessao(
                login,
                sessaoId,
                versaoSessao,
                exigirMfaValidado);
        }

        public bool MarcarMfaValidado(
            string login,
            Guid sessaoId,
            int versaoSessao)
        {
            if (string.IsNullOrWhiteSpace(login) || sessaoId == Guid.Empty || versaoSessao <= 0)
            {
                _logger.Warn(
                    "Não foi possível marcar MFA como válido. Parâmetros inválidos. Login: {Login}, Sessao: {Sessao}, Versao: {Versao}",
                    login,
                    sessaoId,
                    versaoSessao);

                return false;
            }

            var marcado = _dispatcherSessaoAcesso.MarcarMfaValidado(
                login,
                sessaoId,
                versaoSessao);

            // A false from the dispatcher is logged as a warning; only a true result gets the info
            // entry.
            if (!marcado)
            {
                _logger.Warn(
                    "Não foi possível marcar MFA como válido no banco. Login: {Login}, Sessao: {Sessao}, Versao: {Versao}",
                    login,
                    sessaoId,
                    versaoSessao);

                return false;
            }

            _logger.Info(
                "Sessão com MFA validado. Login: {Login}, Sessao: {Sessao}, Versao: {Versao}",
                login,
                sessaoId,
                versaoSessao);

            return true;
        }

        /// <summary>
        /// Revoking one session takes no version, so only login and session id are checked; motivo
        /// is passed through as given, even when null.
        /// </summary>
        public bool RevogarSessao(string login, Guid sessaoId, string motivo)
        {
            if (string.IsNullOrWhiteSpace(login) || sessaoId == Guid.Empty)
            {
                _logger.Warn(
                    "Não foi possível revogar sessão com parâmetros inválidos. Login: {Login}, Sessao: {Sessao}",
                    login,
                    sessaoId);

                return false;
            }

            return _dispatcherSessaoAcesso.RevogarSessao(
                login,
                sessaoId,
                motivo);
        }

        /// <summary>
        /// Only the login is checked; any motivo, including null, goes to the dispatcher unchanged.
        /// </summary>
        public bool RevogarSessoesDoLogin(string login, string motivo)
        {
            if (string.IsNullOrWhiteSpace(login))
            {
                _logger.Warn("Não foi possível revogar sessões do login com parâmetro inválido.");
                return false;
            }

            return _dispatcherSessaoAcesso.RevogarSessoesDoLogin(
                login,
                motivo);
        }

        /// <summary>
        /// No checks or logging; the call goes straight to the dispatcher.
        /// </summary>
        public void LimparExpiradas()
        {
            _dispatcherSessaoAcesso.LimparExpiradas();
        }
    }
}
