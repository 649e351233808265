/*
 * Extension methods that answer access questions about user types and groups. PermiteNivelUsuario
 * decides from a group's level whether it may handle a given user type. IsSuperUser and
 * RetornaTiposAcessoUsuarioLista work on a TipoUsuario alone: the first picks out the two top
 * types, the second lists which types a user of that type may see or assign.
 */
using System.Collections.Generic;

namespace IXTEREN.Acesso.DML
{
    /// <summary>
    /// Métodos de extenção utilizados por tipos da classe TiposAcesso.
    /// 
    /// Os métodos de extenção são uma forma de criar métodos inteligentes das classes sem a necessidade
    /// de alteração nas classes, e sem a necessidade de um sub tipo para a classe.
    /// 
    /// Para criar um método de extenção, a classe que abriga os métodos precisa ser Statica, e os métodos 
    /// dentro dela tambem.
    /// Todo método de extenção tem a palavra chave "this" na frente do seus parametros.
    /// </summary>
    public static class TiposAcessoExtensions
    {
        /// <summary>
        /// Método que indica se um grupo pode criar ou atualizar ou consultar um certo tipo de
        /// usuario.
        /// </summary>
        /// <param name="grupo">Grupo que será avaliado, podendo ser Matriz-Lojas Promotoras-Loja-BasicMaster.</param>
        /// <param name="tipoUsuario">Tipo de grupo que se deseja verificar se tem permissão.</param>
        /// <returns>Verdadeiro para permissão ou falso para negação.</returns>
        public static bool PermiteNivelUsuario(this GrupoUsuario grupo, TiposAcesso.TipoUsuario tipoUsuario)
        {
            // A missing group never grants permission.
            if (grupo == null)
                return false;

            // A group with no defined level may handle any type. Otherwise the enum values are
            // compared numerically, and a group whose level is below the requested type is
            // refused, while an equal or higher level is accepted.
            if (grupo.NivelAcessoUsuario == TiposAcesso.TipoUsuario.NaoDefinido)
                return true;
            else if (grupo.NivelAcessoUsuario < tipoUsuario)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Verifica se um usuario é Master ou Matriz.
        /// </summary>
        public static bool IsSuperUser(this TiposAcesso.TipoUsuario pTipoUsuario)
        {
            return pTipoUsuario.Equals(TiposAcesso.TipoUsuario.Master) || pTipoUsuario.Equals(TiposAcesso.TipoUsuario.Matriz);
        }

        /// <summary>
        /// Types not handled by the switch, such as Loja or NaoDefinido, fall through and return an
        /// empty list.
        /// </summary>
        public static List<TiposAcesso.TipoUsuario> RetornaTiposAcessoUsuarioLista(this TiposAcesso.TipoUsuario pTipoUsuario)
        {
            List<TiposAcesso.TipoUsuario> tiposRetorno = new List<TiposAcesso.TipoUsuario>();

            switch (pTipoUsuario)
            {
                case TiposAcesso.TipoUsuario.Master:
                    // Only Master gets NaoDefinido in its list; Matriz has the same list without
                    // it.
                    tiposRetorno.Add(TiposAcesso.TipoUsuario.NaoDefinido);
                    tiposRetorno.Add(TiposAcesso.TipoUsuario.Master);
                    tiposRetorno.Add(TiposAcesso.TipoUsuario.Matriz);
                    tiposRetorno.Add(TiposAcesso.TipoUsuario.Promotora);
                    tiposRetorno.Add(TiposAcesso.TipoUsuario.Supervisor);
                    tiposRetorno.Add(TiposAcesso.TipoUsuario.Loja);
                    break;
                case TiposAcesso.TipoUsuario.Matriz:
                    tiposRetorno.Add(TiposAcesso.TipoUsuario.Master);
                    tiposRetorno.Add(TiposAcesso.TipoUsuario.Matriz);
                    tiposRetorno.Add(TiposAcesso.TipoUsuario.Promotora);
                    tiposRetorno.Add(TiposAcesso.TipoUsuario.Supervisor);
                    tiposRetorno.Add(TiposAcesso.TipoUsuario.Loja);
                    break;
                case TiposAcesso.TipoUsuario.Promotora:
                    tiposRetorno.Add(TiposAcesso.TipoUsuario.Promotora);
                    tiposRetorno.Add(TiposAcesso.TipoUsuario.Supervisor);
                    tiposRetorno.Add(TiposAcesso.TipoUsuario.Loja);
                    break;
                // Supervisor gets only Loja, not its own type, unlike Master, Matriz and
                // Promotora, which each include themselves.
                case TiposAcesso.TipoUsuario.Supervisor:
                    tiposRetorno.Add(TiposAcesso.TipoUsuario.Loja);
                    break;
            }
            return tiposRetorno;
        }
    }
}
