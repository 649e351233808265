/*
 * Defines multi-factor authentication: a feature switch, second-factor setup for a user email, and
 * validation of a submitted token.
 */
using IXTEREN.Acesso.DML;
using IXTEREN.Acesso.BLL;
using IXTEREN.Acesso.Interfaces;
using IXTEREN.Acesso.Services;
using IXTEREN.Padrao.Interfaces;
using Microsoft.Extensions.Options;

namespace IXTEREN.Acesso.Services;

public interface IMultiFactorAuthService
{
    bool IsMFAFeatureEnabled();

    IXTEREN.Acesso.DML.SetupResponse Setup(string userEmail);

    bool ValidateToken(IXTEREN.Acesso.DML.ValidateRequest request);
}
