using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.API.AM.Model.SwLibrary;

namespace Mimerex.API.AM;

/// <summary>
/// Static entry points to the software library, resolving ISwLibService through ActionInvoker.
/// </summary>
public static partial class SwLib
{
    /// <summary>Whether the object has a software scan.</summary>
    public static bool HasScan(int objectId)
    {
        return ActionInvoker<ISwLibService>.InvokeAction(service => service.HasScan(objectId));
    }

    // The software library's entry points the web app's library pages call (requests for unknown
    // software, scan issue reports, the library's dates), each handed on to ISwLibService.
    public static Task CreateUnknownSwRequest(AddUnknownSwRequest request, CancellationToken cancellationToken)
    {
        return ActionInvoker<ISwLibService>.InvokeActionAsync(service => service.CreateUnknownSwReq(request, cancellationToken));
    }

    public static Task ReportSWScanIssueAsync(SwScanIssue issue, CancellationToken cancellationToken)
    {
        return ActionInvoker<ISwLibService>.InvokeActionAsync(service => service.ReportSwScanIssueAsync(issue, cancellationToken));
    }

    /// <summary>The date of the library at its download address (SwLib_Url); null when unknown.</summary>
    public static DateTime? GetCurrentDate()
    {
        return ActionInvoker<ISwLibService>.InvokeAction(service => service.GetCurrentSwLibDate());
    }

    /// <summary>The date of the library loaded into this database; null when none is.</summary>
    public static DateTime? GetDownloadedDate()
    {
        return ActionInvoker<ISwLibService>.InvokeAction(service => service.GetDownloadedDate());
    }
}
