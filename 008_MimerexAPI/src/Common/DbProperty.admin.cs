using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Common;

/// <summary>
/// The settings the web app's welcome page reads.
/// </summary>
public static partial class DbProperty
{
    public static bool DisableWelcomePage
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.DisableWelcomePage.Value);
    }
}
