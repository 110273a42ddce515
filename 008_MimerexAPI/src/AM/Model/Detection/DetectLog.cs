/*
 * Maps each log message id to one fixed log kind and writes log entries through the detection
 * repository. Each static Add overload looks up the table entry for the given id. It then calls
 * Store, which passes the id as an int, the entry's kind and the caller's data to AddLogEntry. One
 * overload logs against a detection id, one unpacks a tblDetect row into that same call, and one
 * logs against a node and detection kind with no detection id.
 */
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.API.AM.Model.Detection
{
    public class DetectLog
    {
        private readonly tString.Id id;
        private readonly Log.Kind logKind;

        /// <summary>
        /// Instances are created only in the static messages table below, so each message id
        /// carries one log kind.
        /// </summary>
        private DetectLog(tString.Id id, Log.Kind logKind)
        {
            this.id = id;
            this.logKind = logKind;
        }

        private void Store(IDetectionRepository detectionRepository, int? detectId, int? nodeId, Detection.Kind? detectKind, int personId, params string[] parameters)
        {
            // The kind comes from the table entry, not from the caller, so a given message is
            // always stored under the same category.
            detectionRepository.AddLogEntry((int)id, detectId, nodeId, detectKind, logKind, personId, parameters);
        }

        public static void Add
        (
            IDetectionRepository detectionRepository,
            tString.Id stringId,
            int detectId,
            int? nodeId,
            int personId,
            params string[] parameters
        )
        {
            // The detection kind is passed as null here; the entry is tied to the detection id and
            // the optional node.
            FindLogMessage(stringId).Store(detectionRepository, detectId, nodeId, null, personId, parameters);
        }

        public static void Add
        (
            IDetectionRepository detectionRepository,
            tString.Id stringId,
            tblDetect detect,
            int personId,
            params string[] parameters
        )
        {
            Add(detectionRepository, stringId, detect.intDetectId, detect.lintComputerNodeId, personId, parameters);
        }

        public static void Add
        (
            IDetectionRepository detectionRepository,
            tString.Id stringId,
            int nodeId,
            Detection.Kind detectionKind,
            int personId,
            params string[] parameters
        )
        {
            // The detection id is null here, for entries that belong to a node and a detection
            // kind rather than to one detection.
            FindLogMessage(stringId).Store(detectionRepository, null, nodeId, detectionKind, personId, parameters);
        }

        private static DetectLog FindLogMessage(tString.Id stringId)
        {
            // First throws InvalidOperationException when the id has no entry, so every id passed
            // to Add must be listed in messages; a duplicate id would resolve to its first entry.
            return messages.Where(x => x.id == stringId).First();
        }

        private static readonly List<DetectLog> messages = new List<DetectLog> {
            new DetectLog(tString.Id.DetectWaitingForEval, Log.Kind.Info),
            new DetectLog(tString.Id.DetectCoreHwComponentsChanged, Log.Kind.DiffDetVsTree),
            new DetectLog(tString.Id.DetectPropertyChanged, Log.Kind.PropertyChanged),
            new DetectLog(tString.Id.DetectHwNothingChanged, Log.Kind.Info),
            new DetectLog(tString.Id.DetectHwUpdatedByDetect, Log.Kind.Info),
            new DetectLog(tString.Id.DetectNotLoadedComputerExceededLicence, Log.Kind.ComputerOff),
            new DetectLog(tString.Id.DetectNotEvaluatedComputerExceededLicence, Log.Kind.ComputerOff),
            new DetectLog(tString.Id.DetectComputerSystemNotFound, Log.Kind.Error),
            new DetectLog(tString.Id.DetectBiosSnIsInAnotherComputer, Log.Kind.DiffDetVsTree),
            new DetectLog(tString.Id.DetectLoadError, Log.Kind.Error),
            new DetectLog(tString.Id.DetectSwNothingChange, Log.Kind.Info),
            new DetectLog(tString.Id.DetectSwUpdatedByDetect, Log.Kind.Info),
            new DetectLog(tString.Id.DetectEvaluationError, Log.Kind.Error),
            new DetectLog(tString.Id.ScanScheduledToComputer, Log.Kind.Info),
            new DetectLog(tString.Id.DataFromAgentReceived, Log.Kind.Info),
            new DetectLog(tString.Id.DetectionFinishedByAgent, Log.Kind.Info),
            new DetectLog(tString.Id.DetectNotLoadedComputerRemoved, Log.Kind.Info),
        };
    }
}
