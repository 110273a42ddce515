/*
 * Static entry points for asset-library work, routed through ActionInvoker to four services:
 * IAssetLibService, IGenerateLibraryService, IComputerService and IScanService. Scan data can flow
 * in steps here: LoadScanInfo reads a ScanInfo from a stream, and GetComputerInfoByScanInfo turns
 * that ScanInfo into a ComputerInfo. Library generation either writes a cab into a caller-supplied
 * stream or returns JSON as bytes.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Mimerex.API.AM.Model.Detection;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;

namespace Mimerex.API.Internal;

public static class AssetLib
{
    /// <summary>
    /// The stream, person, settings and token are forwarded unchanged. isSwLibScan defaults to
    /// false.
    /// </summary>
    public static DetectionInfo LoadDetection(Stream stream, int personId, ScanLoadSettings loadSettings, CancellationToken cancellationToken, bool isSwLibScan = false)
    {
        return ActionInvoker<IAssetLibService>.InvokeAction(service => service.LoadDetection(stream, personId, loadSettings, cancellationToken, isSwLibScan));    
    }

    public static async Task<bool> EvalDetectionAsync(tblDetect detect, int personId, CancellationToken cancellationToken)
    {
        // The service's task is passed to InvokeActionAsync<bool> directly, without an async
        // lambda, and its result is awaited here.
        return await ActionInvoker<IAssetLibService>.InvokeActionAsync<bool>(service => service.EvalDetectionAsync(detect, personId, cancellationToken));        
    }

    /// <summary>
    /// The cab output is written into the stream the caller passes in. Nothing is returned.
    /// </summary>
    public static void GenerateCabFile(Stream cabStream)
    {
        ActionInvoker<IGenerateLibraryService>.InvokeAction(service => service.GenerateCabFile(cabStream));
    }

    public static byte[] GenerateJsonFile()
    {
        return ActionInvoker<IGenerateLibraryService>.InvokeAction(service => service.GenerateJsonFile());
    }

    public static tblDetect GetDetectById(int detectId)
    {
        return ActionInvoker<IAssetLibService>.InvokeAction<tblDetect>(service => service.GetDetectById(detectId));        
    }

    public static ScanInfo LoadScanInfo(Stream stream)
    {
        return ActionInvoker<IAssetLibService>.InvokeAction(service => service.LoadScanInfo(stream));
    }

    public static ComputerInfo GetComputerInfoByScanInfo(ScanInfo scanInfo)
    {
        return ActionInvoker<IComputerService>.InvokeAction(service => service.GetComputerInfoByScanInfo(scanInfo));
    }

    /// <summary>
    /// This routes to IScanService rather than the asset-library service.
    /// </summary>
    public static void RecalculateAgentScannerPropertyLockout(int objectId)
    {
        ActionInvoker<IScanService>.InvokeAction(service => service.RecalculateAgentScannerPropertyLockout(objectId));        
    }
}
