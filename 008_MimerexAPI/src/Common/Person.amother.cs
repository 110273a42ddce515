using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Common;

public static partial class Person
{
    /// <summary>Whether any asset names the person as the one responsible for it.</summary>
    public static Task<bool> IsResponsibleForAssetAsync(int personId, CancellationToken cancellationToken = default)
    {
        return ActionInvoker<IPersonService>.InvokeActionAsync(service => service.IsResponsibleForAssetAsync(personId, cancellationToken));
    }
}
