/*
 * Reads and saves the email sending settings for a product. Salvar reads the stored record first,
 * without decrypting its password. It then decides between insert and update and stores the
 * password as the value UsuSenhaBase produces. Failures come back as a message string and are not
 * thrown.
 */
using IXTEREN.Acesso.DAL;
using IXTEREN.Acesso.DML;
using static IXTEREN.Acesso.DML.TiposAcesso;
using IXTEREN.Util;
using IXTEREN.Util.DML;
using System;

namespace IXTEREN.Acesso.BLL
{
    public class BoParametrosEmail
    {
        private readonly TipoProduto _tipoAcessoProduto;

        public BoParametrosEmail(TipoProduto pTipoAcessoProduto)
        {
            _tipoAcessoProduto = pTipoAcessoProduto;
        }

        /// <summary>
        /// By default the password comes back decrypted. Salvar passes false because it only needs
        /// the record's key fields.
        /// </summary>
        public ParametrosEmail Consultar(bool pDescriptografarSenha = true)
        {
            var dispatcherParametrosEmail = new DispatcherParametrosEmail(_tipoAcessoProduto);
            return dispatcherParametrosEmail.Consultar(pDescriptografarSenha);
        }

        public string Salvar(ParametrosEmail parametrosEmail)
        {
            try
            {
                var parametrosEmailBase = this.Consultar(false);

                // The password is set on a UsuSenhaBase built with the "3DES" cryptography from
                // FactoryUtil, and SenhaCripyt is the value sent to the database.
                var usuSenha = new UsuSenhaBase(FactoryUtil.CreateCriptografia("3DES"));
                usuSenha.aSenha = parametrosEmail.SenhaEmail;

                var dispatcher = new DispatcherParametrosEmail(_tipoAcessoProduto);

                // A missing record, or one with a blank NomeRemetente, is treated as not
                // configured and inserted with the incoming CodigoEmpregador. Otherwise the stored
                // CodigoEmpregador identifies the row to update, so an incoming employer code is
                // ignored on update.
                if (parametrosEmailBase == null || string.IsNullOrWhiteSpace(parametrosEmailBase.NomeRemetente))
                {
                    dispatcher.Incluir(
                        parametrosEmail.CodigoEmpregador,
                        parametrosEmail.NomeRemetente,
                        parametrosEmail.EmailRemetente,
                        usuSenha.SenhaCripyt,
                        parametrosEmail.ServidorSmtp,
                        parametrosEmail.UsuarioSmtp,
                        parametrosEmail.PortaSmtp,
                        parametrosEmail.TipoSeguranca);
                }
                else
                {
                    dispatcher.Alterar(
                        parametrosEmailBase.CodigoEmpregador,
                        parametrosEmail.NomeRemetente,
                        parametrosEmail.EmailRemetente,
                        usuSenha.SenhaCripyt,
                        parametrosEmail.ServidorSmtp,
                        parametrosEmail.UsuarioSmtp,
                        parametrosEmail.PortaSmtp,
                        parametrosEmail.TipoSeguranca);
                }

                // An empty string means success, so callers test the return for emptiness and not
                // for an exception.
                return string.Empty;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
