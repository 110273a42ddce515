using Mimerex.API.AM.Model.Detection;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Internal;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Services.Implementation
{
    /// <summary>
    /// Wraps the static AssetLib API so that scan loading can be injected; no checks are added on
    /// top.
    /// </summary>
    public class AssetLibService : ServiceBase, IAssetLibService
    {
        public AssetLibService(ILogger<AssetLibService> logger) : base(logger) { }

        /// <summary>
        /// Loads detection process.
        /// </summary>
        /// <param name="personId">Person id</param>
        /// <param name="stream">Input stream with xml file to load detection</param>
        /// <param name="loadSettings">Detection load settings</param>
        /// <param name="cancellationToken"></param>
        /// <returns>Basic detection info</returns>
        public DetectionInfo LoadDetection(Stream stream, int personId, ScanLoadSettings loadSettings, CancellationToken cancellationToken)
        {
            // The trailing false is a fixed fifth argument that callers of this service cannot
            // change; every load through this method uses it.
            return Mimerex.API.Internal.AssetLib.LoadDetection(stream, personId, loadSettings, cancellationToken, false);
        }

        /// <summary>
        /// Evaluate loaded detection data.
        /// </summary>
        /// <param name="detect">Detection entity</param>
        /// <param name="personId">Person id</param>
        /// <param name="cancellationToken"></param>
        public void EvalDetection(tblDetect detect, int personId, CancellationToken cancellationToken)
        {
            // The same person id and cancellation token go through unchanged; evaluation runs on
            // the tblDetect entity the caller already holds.
            Mimerex.API.Internal.AssetLib.EvalDetection(detect, personId, cancellationToken);
        }

        /// <summary>
        /// Upgrade SWLIB detection log to new version.
        /// </summary>
        /// <param name="newSwLibDate">The SWLIB date for which the detection log is to be upgraded</param>
        /// <param name="stream">Input stream with xml file</param>
        /// <param name="cancellationToken"></param>
        /// <returns>True if upgrade were successful, otherwise false.</returns>
        public async Task<bool> UpgradeSwLibAsync(DateTime newSwLibDate, Stream stream, CancellationToken cancellationToken)
        {
            // The result is passed back as it is; false means the upgrade did not succeed, and
            // callers must check it.
            return await Mimerex.API.Internal.AssetLib.UpgradeSwLibAsync(newSwLibDate, stream, cancellationToken);
        }

        /// <summary>
        /// Adds message to detection
        /// </summary>
        /// <param name="detectId">detection id</param>
        /// <param name="nodeId">node id</param>
        /// <param name="stringId">message id</param>
        /// <param name="personId">person id</param>
        public void AddMessageToLog(int detectId, int? nodeId, tString.Id stringId, int personId)
        {
            // nodeId may be null, which allows messages that belong to no particular node.
            Mimerex.API.Internal.AssetLib.AddMessageToLog(detectId, nodeId, stringId, personId);
        }

        /// <summary>
        /// Reverts value of Created to value stored directly in Created XML field instead of UTC date stored in tblDetect.dtmCreated. Doesn't change tblDetect.dtmCreated.
        /// </summary>
        /// <param name="detectId">Id of detection</param>
        public void RevertDetectCreatedDate(int detectId)
        {
            // Only the value reported as Created changes; the stored UTC value in
            // tblDetect.dtmCreated is left untouched.
            Mimerex.API.Internal.AssetLib.RevertDetectCreatedDate(detectId);
        }

        /// <summary>
        /// Deletes cached SW evaluator images
        /// </summary>
        public void ClearSwEvaluatorCachedImages()
        {
            // Takes no arguments, so the whole cache is cleared each time.
            Mimerex.API.Internal.AssetLib.ClearSwEvaluatorCachedImages();
        }
    }
}
