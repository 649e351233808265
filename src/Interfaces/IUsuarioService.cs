/*
 * Declares the user operations of the access module: creating a user, changing a password, looking
 * a login up across product databases, checking a reset token, and building a signed-in user's
 * menu and routines.
 */
namespace IXTEREN.Acesso.Interfaces
{
    public interface IUsuarioService
    {
        System.Threading.Tasks.Task<IXTEREN.Acesso.Modelos.ApiAcessoIncluirResponse> IncluirUsuario(IXTEREN.Acesso.Modelos.ApiAcessoIncluirUsuarioRequest request);
        IXTEREN.Acesso.Modelos.ApiAcessoBaseResponse AlterarSenha(IXTEREN.Acesso.Modelos.ApiAcessoAlterarSenhaRequest request);
        System.Collections.Generic.IEnumerable<IXTEREN.Acesso.DML.Usuario> ConsultarUsuariosLogin(string pLogin);
        bool IsManyProductsUser(string login, out System.Collections.Generic.List<IXTEREN.Acesso.DML.TiposAcesso.TipoProduto> produtosLogin);
        bool IsValidTokenResetPassword(string token, out string mensagemValidacao, out IXTEREN.Acesso.DML.Usuario usuario);
        IXTEREN.Acesso.Modelos.ConsultaUsuariosResponse ConsultarUsuariosProdutos(string pLogin);
        /// <summary>
        /// Takes a ConsultarUsuariosProdutos result, so that lookup runs first.
        /// </summary>
        IXTEREN.Acesso.Modelos.MenuModel GetAvailableModules(IXTEREN.Acesso.Modelos.ConsultaUsuariosResponse usuarioLogado);
        System.Collections.Generic.IEnumerable<IXTEREN.Padrao.Interfaces.IRotina> RetornarRotinasUsuario(IXTEREN.Acesso.DML.TiposAcesso.TipoProduto pTipoProduto, IXTEREN.Acesso.DML.Usuario pGruposUsuarios);
    }
}
