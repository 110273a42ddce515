/*
 * Contract for the asset library's detection work: loading scan data from a cab stream into a
 * DetectionInfo, in a plain and a SwLib variant, evaluating a stored detection by id, upgrading
 * the software library from a cab stream with a date, and logging a string-id message.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Asset.Lib.Models.Detection;
using Mimerex.Asset.Lib.Models.SwLibrary;
using Mimerex.Asset.Lib.Repository;
using Mimerex.Asset.Lib.Utils;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Asset.Lib.Services;

public interface IAssetLibService
{
    DetectionInfo LoadDetection(Stream cabStream, int personId, CancellationToken cancellationToken);
    DetectionInfo LoadDetectionSwLib(Stream cabStream, int personId, CancellationToken cancellationToken);
    void EvalDetection(int detectId, int personId, CancellationToken cancellationToken);
    Task<bool> UpgradeSwLibAsync(DateTime newSwLibDate, Stream cabStream, CancellationToken cancellationToken);
    void AddMessageToLog(int detectId, int? nodeId, tString.Id stringId, int personId);
}
