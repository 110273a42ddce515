/*
 * Static facade over ICheckSettingsService that returns object counts through ActionInvoker.
 */
using System;

using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Internal;

public class CheckSettings
{
    /// <summary>
    /// A null timeout is the default and is forwarded unchanged.
    /// </summary>
    public static int GetComputersCount(TimeSpan? timeout = null)
    {
        return ActionInvoker<ICheckSettingsService>.InvokeAction(s => s.GetComputersCount(timeout));
    }

    public static int GetOtherObjectsCount(TimeSpan? timeout = null)
    {
        return ActionInvoker<ICheckSettingsService>.InvokeAction(s => s.GetOtherObjectsCount(timeout));
    }
}
