/*
 * Records user access logins and reads or increments a per-login count of failed attempts, each
 * through one stored procedure on the DispatcherBaseJD connection.
 */
using System;
using IXTEREN.Acesso.DML;
using IXTEREN.Util.DAL;

namespace IXTEREN.Acesso.DAL
{
    internal class DispatcherLogin : DispatcherBaseJD
    {
        private const string PROC_INCLUIR_LOG_ACESSO_USUARIO = "IXTEREN_SP_BPOACE_LOGIN_INCLUIR_LOG_ACE_V2";

        private const string PROC_INCREMENTAR_FALHA_LOGIN = "IXTEREN_SP_BPOACE_LOGIN_INCREMENTAR_FALHA_LOGIN_V1";

        private const string PROC_CONSULTAR_TENTATIVAS_LOGIN = "IXTEREN_SP_BPOACE_LOGIN_CONSULTAR_TENTATIVAS_LOGIN_V1";

        public DispatcherLogin(TiposAcesso.TipoProduto pTipoAcessoProduto)
            : base(pTipoAcessoProduto)
        {
        }

        public void IncluirLog(string pLogin, string pIP, string pOrigem)
        {
            // Positional order: local timestamp, login, IP, origin.
            var objParametrosFunc = new Object[] { DateTime.Now, pLogin, pIP, pOrigem };
            AcessoTabelasJD.ExecutarRequisicao(PROC_INCLUIR_LOG_ACESSO_USUARIO, ref objParametrosFunc);
        }

        internal int ConsultarFalhasLogin(string pLogin)
        {
            var tentativas = 0;
            var parametros = new object[]
            {
                pLogin
            };
            var ds = AcessoTabelasJD.ObterRegistros(PROC_CONSULTAR_TENTATIVAS_LOGIN, ref parametros);
            // Returns 0 when the procedure yields no table or no rows. Otherwise it returns
            // USQTDACEINV from the first row, which throws if that value is DBNull.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                tentativas = Convert.ToInt32(ds.Tables[0].Rows[0]["USQTDACEINV"]);
            }
            return tentativas;
        }

        internal void IncrementarFalhaLogin( string login)
        {
            var objParametrosFunc = new object[] { login };
            // Only the login is sent; nothing is read back, so the new count must be fetched with
            // ConsultarFalhasLogin.
            AcessoTabelasJD.ExecutarRequisicao(PROC_INCREMENTAR_FALHA_LOGIN, ref objParametrosFunc);
        }
    }
}
