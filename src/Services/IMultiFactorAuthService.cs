using IXTEREN.Acesso.DML;
using IXTEREN.Acesso.BLL;
using IXTEREN.Acesso.Interfaces;
using IXTEREN.Acesso.Services;
using IXTEREN.Padrao.Interfaces;
using IXTEREN.Util.ExtensionMethods;
using Microsoft.Extensions.Options;

namespace IXTEREN.Acesso.Services;

/// <summary>
/// Contract for optional two-factor sign-in, covering a feature switch, per-user setup and code
/// validation.
/// </summary>
public interface IMultiFactorAuthService
{
    bool IsMFAFeatureEnabled();

    IXTEREN.Acesso.DML.SetupModel Setup(string userEmail);

    bool ValidateToken(IXTEREN.Acesso.DML.ValidateModel request);
}
