/*
 * Manages users of the central access area. Listing and reading pass straight to one
 * DispatcherGestaoAcessoCentral. SalvarUsuario validates and normalizes the user, encrypts a
 * password when one applies, saves the user with its principal product, and then saves every
 * product under the returned code. Products must be saved after the user so that a new user's code
 * is known.
 */
using System;
using System.Linq;
using System.Security;
using IXTEREN.Acesso.DAL;
using IXTEREN.Acesso.DML;
using static IXTEREN.Acesso.DML.TiposAcesso;
using IXTEREN.Util;
using IXTEREN.Util.Helpers;

namespace IXTEREN.Acesso.BLL
{
    public class BoGestaoAcessoCentral
    {
        private readonly DispatcherGestaoAcessoCentral _dispatcher = new DispatcherGestaoAcessoCentral();

        public UsuariosAcessoCentral ListarUsuarios(
            TipoProduto produto, string login, string nome, string cpf,
            TipoUsuario tipoUsuario, TipoSituacao status, int startRow, int maxRows)
        {
            return _dispatcher.ListarUsuarios(produto, login, nome, cpf, tipoUsuario, status, startRow, maxRows);
        }

        public UsuarioAcessoCentral ConsultarUsuario(int codigoUsuario)
        {
            return _dispatcher.ConsultarUsuario(codigoUsuario);
        }

        public int SalvarUsuario(UsuarioAcessoCentral usuario, SecureString senha, string loginAlteracao)
        {
            ValidarUsuario(usuario);

            // ValidarUsuario has already left exactly one product marked Principal, so the first
            // lookup finds it.
            UsuarioProdutoAcessoCentral produtoPrincipal =
                usuario.Produtos.FirstOrDefault(x => x.Principal) ??
                usuario.Produtos.FirstOrDefault() ??
                throw new Padrao.Exceptions.MsgWarningException(
                    "Informe ao menos um produto para o usuário.");

            // Login and name are stored trimmed and in invariant uppercase.
            usuario.Login = usuario.Login.Trim().ToUpperInvariant();
            usuario.NomeUsuario = usuario.NomeUsuario.Trim().ToUpperInvariant();

            string senhaCripto = string.Empty;
            // A CodigoUsuario of zero or less means a new user, who must supply a password; an
            // existing user given a null or blank password is saved with an empty senhaCripto.
            if (usuario.CodigoUsuario <= 0)
            {
                if (senha == null || string.IsNullOrWhiteSpace(senha.ToPlainString()))
                    throw new Padrao.Exceptions.MsgWarningException("Informe a senha inicial.");
                senhaCripto = CriptografarSenha(senha);
            }
            else if (senha != null && !string.IsNullOrWhiteSpace(senha.ToPlainString()))
            {
                senhaCripto = CriptografarSenha(senha);
            }

            int codigo = _dispatcher.SalvarUsuario(usuario, senhaCripto, produtoPrincipal, loginAlteracao);

            // Each product receives the code returned by the user save, which for a new user is
            // the first point at which that code exists.
            foreach (UsuarioProdutoAcessoCentral produto in usuario.Produtos)
            {
                produto.CodigoUsuario = codigo;
                _dispatcher.SalvarProduto(codigo, produto, loginAlteracao);
            }

            return codigo;
        }

        public GruposUsuario ListarGrupos(TipoProduto produto, TipoSituacao status)
        {
            return _dispatcher.ListarGrupos(produto, string.Empty, status);
        }

        public AlcadasEsteira ListarAlcadas(TipoProduto produto)
        {
            return _dispatcher.ListarAlcadas(produto, string.Empty);
        }

        private static void ValidarUsuario(UsuarioAcessoCentral usuario)
        {
            if (usuario == null)
                throw new Padrao.Exceptions.MsgWarningException("Informe os dados do usuário.");
            if (string.IsNullOrWhiteSpace(usuario.Login))
                throw new Padrao.Exceptions.MsgWarningException("O login não pode ser vazio.");
            if (string.IsNullOrWhiteSpace(usuario.NomeUsuario))
                throw new Padrao.Exceptions.MsgWarningException("O nome do usuário não pode ser vazio.");
            if (string.IsNullOrWhiteSpace(usuario.CPF))
                throw new Padrao.Exceptions.MsgWarningException("O CPF não pode ser vazio.");
            if (usuario.Produtos == null || usuario.Produtos.Count == 0)
                throw new Padrao.Exceptions.MsgWarningException(
                    "Informe ao menos um produto para o usuário.");

            // When no product or several products are marked principal, the first in the list
            // becomes principal and every other one is cleared; with exactly one, the flags are
            // left untouched.
            if (usuario.Produtos.Count(x => x.Principal) != 1)
                usuario.Produtos.ForEach(x => x.Principal = x == usuario.Produtos.First());
        }

        /// <summary>
        /// Builds the encrypted form by passing the SecureString's plain text into UsuSenhaBase
        /// along with a cryptography object from FactoryUtil, and returns SenhaCripyt.
        /// </summary>
        private static string CriptografarSenha(SecureString senha)
        {
            return new UsuSenhaBase(
                FactoryUtil.CreateCriptografia("3DES"))
            {
                aSenha = senha.ToPlainString()
            }.SenhaCripyt;
        }
    }
}
