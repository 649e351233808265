/*
 * Carries the result of one login attempt: the login name, the user records that passed
 * validation, and the first error message recorded for each product type that failed.
 */
#nullable enable
#region Imports

using System.Collections.Generic;
using IXTEREN.Acesso.DML;

#endregion

namespace IXTEREN.Acesso.Services;
internal class AuthenticationResult
{
    public string Login { get; internal set; }
    public List<Usuario> Usuarios { get; set; }

    public Dictionary<IXTEREN.Acesso.DML.TiposAcesso.TipoProduto, string> ValidationErrors { get; set; }

    /// <summary>
    /// Both collections start empty, so callers can add to them without null checks, and an attempt
    /// where every record fails still yields an empty user list.
    /// </summary>
    public AuthenticationResult(string login)
    {
        this.Usuarios = new List<Usuario>();
        this.ValidationErrors = new Dictionary<IXTEREN.Acesso.DML.TiposAcesso.TipoProduto, string>();

        Login = login;

    }
}
