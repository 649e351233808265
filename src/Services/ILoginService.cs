/*
 * Defines the login flow. It validates a password against every user record linked to a login,
 * then builds a product URL that carries a freshly generated redirect token for the chosen
 * product.
 */
#region Imports

using System.Security;
using IXTEREN.Acesso.BLL;
using IXTEREN.Acesso.Interfaces;
using IXTEREN.Clientes;
using IXTEREN.Padrao.Exceptions;
using IXTEREN.Padrao.Interfaces;
using IXTEREN.Padrao.Modelos;
using IXTEREN.Token;
using IXTEREN.Util;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using IXTEREN.Acesso.DML;

#endregion

namespace IXTEREN.Acesso.Services;
internal interface ILoginService
{
    AuthenticationResult Authenticate(string username, SecureString password, string ipUsuario);

    string GeraUrlRedirecionamentoComToken(string loginUsuario, ProdutoIXTEREN produtoOrigem);
}
