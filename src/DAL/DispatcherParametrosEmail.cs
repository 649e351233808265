/*
 * Reads, inserts and updates the SMTP settings used for outgoing e-mail through three stored
 * procedures. The stored password is decrypted on read through UsuSenhaBase with a "3DES"
 * cryptography object from FactoryUtil, unless the caller opts out.
 */
using System;
using System.Data;
using IXTEREN.Acesso.DML;
using IXTEREN.Util;
using IXTEREN.Util.DAL;

namespace IXTEREN.Acesso.DAL
{
    internal class DispatcherParametrosEmail : DispatcherBaseJD
    {
        private const string PROC_CONSULTAR_PARAMETROS_EMAIL = "IXTEREN_SP_BPOACE_PARAMETROS_EMAIL_CONSULTAR_V2";

        private const string PROC_INCLUIR_PARAMETROS_EMAIL = "IXTEREN_SP_BPOACE_PARAMETROS_EMAIL_INCLUIR_V3";

        private const string PROC_ALTERAR_PARAMETROS_EMAIL = "IXTEREN_SP_BPOACE_PARAMETROS_EMAIL_ALTERAR_V3";

        public DispatcherParametrosEmail(TiposAcesso.TipoProduto pTipoAcessoProduto)
            : base(pTipoAcessoProduto)
        {
        }

        public ParametrosEmail Consultar(bool pDescriptografarSenha = true)
        {
            var resultado = new ParametrosEmail();

            object[] parametrosFunc = { };
            // Only the first row of the first table is used. With no rows, an empty
            // ParametrosEmail is returned.
            DataSet ds = AcessoTabelasJD.ObterRegistros(PROC_CONSULTAR_PARAMETROS_EMAIL, ref parametrosFunc);
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                DataRow dr = ds.Tables[0].Rows[0];
                // Each column is copied only when it is not DBNull, so a null column leaves its
                // property at the ParametrosEmail default.
                if (dr["PECODEMPR"] != System.DBNull.Value)
                    resultado.CodigoEmpregador = Convert.ToInt32(dr["PECODEMPR"]);
                if (dr["PENMREMETENTE"] != System.DBNull.Value)
                    resultado.NomeRemetente = Convert.ToString(dr["PENMREMETENTE"]);
                if (dr["PESERVIDOR"] != System.DBNull.Value)
                    resultado.ServidorSmtp = Convert.ToString(dr["PESERVIDOR"]);
                if (dr["PENRPORTA"] != System.DBNull.Value)
                    resultado.PortaSmtp = Convert.ToInt32(dr["PENRPORTA"]);
                if (dr["PEEMAIL"] != System.DBNull.Value)
                    resultado.EmailRemetente = Convert.ToString(dr["PEEMAIL"]);
                // With pDescriptografarSenha false, SenhaEmail is left unset; neither the
                // decrypted nor the stored form of the password is returned.
                if (pDescriptografarSenha && dr["PESENHA"] != System.DBNull.Value)
                {
                    var senha = Convert.ToString(dr["PESENHA"]);
                    var usuSenha = new UsuSenhaBase(FactoryUtil.CreateCriptografia("3DES")) { SenhaCripyt = senha };
                    resultado.SenhaEmail = usuSenha.Senha();
                }
                if (dr["PETIPOSEGURANCA"] != System.DBNull.Value)
                    resultado.TipoSeguranca = Convert.ToInt32(dr["PETIPOSEGURANCA"]);
                if (dr["PEUSUSMTP"] != System.DBNull.Value)
                    resultado.UsuarioSmtp = Convert.ToString(dr["PEUSUSMTP"]);
            }

            return resultado;
        }

        public void Incluir(int pCodigoEmpregador, string pNomeRemetente, string pEmail, string pSenha, string pServidor, string pUsuarioSMTP, int pPorta, int pTipoSeguranca)
        {
            // pSenha is sent as received; this method applies no encryption. Alterar uses the
            // identical parameter order, so the two arrays must stay in step.
            object[] parametrosFunc = { pCodigoEmpregador, pNomeRemetente, pEmail, pSenha, pServidor, pUsuarioSMTP, pPorta, pTipoSeguranca };
            AcessoTabelasJD.ExecutarRequisicao(PROC_INCLUIR_PARAMETROS_EMAIL, ref parametrosFunc);
        }

        public void Alterar(int pCodigoEmpregador, string pNomeRemetente, string pEmail, string pSenha, string pServidor, string pUsuarioSMTP, int pPorta, int pTipoSeguranca)
        {
            object[] parametrosFunc = { pCodigoEmpregador, pNomeRemetente, pEmail, pSenha, pServidor, pUsuarioSMTP, pPorta, pTipoSeguranca };
            AcessoTabelasJD.ExecutarRequisicao(PROC_ALTERAR_PARAMETROS_EMAIL, ref parametrosFunc);
        }
    }
}
