using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.AM;

/// <summary>
/// Automatic assignment and release of software licences on a computer.
/// </summary>
public static class License
{
    /// <summary>
    /// Assigns the automatically assigned licences that fit the computer.
    /// </summary>
    public static int AutoAssign(int computerId)
        => ActionInvoker<ILicenseService>.InvokeAction(Service => Service.AutoAssign(computerId));

    /// <summary>
    /// Releases the automatically assigned licences the computer no longer needs.
    /// </summary>
    public static int AutoRelease(int computerId)
        => ActionInvoker<ILicenseService>.InvokeAction(Service => Service.AutoRelease(computerId));
}
