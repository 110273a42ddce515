/*
 * Each detection log message id is tied to a log kind in a fixed static table, and one log entry
 * is written through the repository per call, with optional string parameters packed into XML
 * elements. Callers use the static Add overloads. The tblDetect overload only takes the detect id
 * and the computer node id from the record and forwards them. The other overload looks up the
 * table entry for the message id and calls Store on it, which builds the parameter XML and hands
 * everything to AddLogEntry.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Mimerex.API.AM.Model.Log;
using Mimerex.API.Common.Model.Database;
using Mimerex.Service.Repository;

namespace Mimerex.Service.Models.Detection
{
    internal class DetectLog
    {
        /// <summary>
        /// Every message id this class can log, each paired with the log kind stored with the
        /// entry. Lookup in Add is by id, so list order does not matter; 124 appears before 123. An
        /// id missing from this table cannot be logged.
        /// </summary>
        private static readonly List<DetectLog> messages = new()
        {
            // 106
            new DetectLog(tString.Id.Detection_Log106, Kind.DetectLog),

            // 107
            new DetectLog(tString.Id.Detection_Log107, Kind.DetectLogError),

            // 108
            new DetectLog(tString.Id.Detection_Log108, Kind.Security),

            // 109
            new DetectLog(tString.Id.Detection_Log109, Kind.DetectLogDetail),

            // 110
            new DetectLog(tString.Id.Detection_Log110, Kind.InventoryChange),

            // 111
            new DetectLog(tString.Id.Detection_Log111, Kind.DetectLogDetail),

            // 112
            new DetectLog(tString.Id.Detection_Log112, Kind.DetectLogDetail),

            // 113
            new DetectLog(tString.Id.Detection_Log113, Kind.DetectLogDetail),

            // 114
            new DetectLog(tString.Id.Detection_Log114, Kind.DetectLog),

            // 115
            new DetectLog(tString.Id.Detection_Log115, Kind.DetectLog),

            // 116
            new DetectLog(tString.Id.Detection_Log116, Kind.DetectLogWarning),

            // 117
            new DetectLog(tString.Id.Detection_Log117, Kind.DetectLog),

            // 118
            new DetectLog(tString.Id.Detection_Log118, Kind.DetectLog),

            // 119
            new DetectLog(tString.Id.Detection_Log119, Kind.License),

            // 120
            new DetectLog(tString.Id.Detection_Log120, Kind.License),

            // 121
            new DetectLog(tString.Id.Detection_Log121, Kind.Security),

            // 122
            new DetectLog(tString.Id.Detection_Log122, Kind.DetectLogError),

            // 124
            new DetectLog(tString.Id.Detection_Log124, Kind.DetectLogError),

            // 123
            new DetectLog(tString.Id.Detection_Log123, Kind.DetectLogWarning),

            // 125
            new DetectLog(tString.Id.Detection_Log125, Kind.Security),

            // 126
            new DetectLog(tString.Id.Detection_Log126, Kind.DetectLog),

            // 127
            new DetectLog(tString.Id.Detection_Log127, Kind.DetectLog),

            // 128
            new DetectLog(tString.Id.Detection_Log128, Kind.DetectLogWarning),

            // 129
            new DetectLog(tString.Id.Detection_Log129, Kind.Activity),
        };

        private readonly tString.Id id;
        private readonly Kind logKind;

        private DetectLog(tString.Id id, Kind logKind)
        {
            this.id = id;
            this.logKind = logKind;
        }

        public void Store(IDetectionRepository repo, int detectId, int? nodeId, int personId, params string[]? parameters)
        {
            // With no parameters, or an empty array, the repository receives an empty string
            // rather than null.
            var parametersXml = "";
            if (parameters != null && parameters.Any())
            {
                // The document only serves as a factory for elements; they are never attached to
                // it, and only their serialized text is kept.
                var doc = new XmlDocument();

                // Parameters are numbered from 1 in array order. For example ("PC01", "x<y")
                // becomes <param id="1">PC01</param><param id="2">x&lt;y</param>, a fragment with
                // no root element, because InnerText escapes markup characters.
                for (var i = 0; i < parameters.Length; i++)
                {
                    var paramNode = doc.CreateElement("param");
                    paramNode.SetAttribute("id", $"{i + 1}");
                    paramNode.InnerText = parameters[i] ?? "";
                    parametersXml += paramNode.OuterXml;
                }
            }

            // The message id is stored as its integer value, together with the kind taken from the
            // table entry.
            repo.AddLogEntry((int)id, detectId, nodeId, logKind, personId, parametersXml);
        }

        public static void Add(IDetectionRepository repo, tString.Id stringId, int detectId, int? nodeId, int personId,
            params string[]? parameters)
        {
            // First throws InvalidOperationException when the id has no entry in the table.
            var logRecord = messages.Where(x => x.id == stringId).First();
            logRecord.Store(repo, detectId, nodeId, personId, parameters);
        }

        public static void Add(IDetectionRepository repo, tString.Id stringId, tblDetect detect, int personId,
            params string[]? parameters)
        {
            Add(repo, stringId, detect.intDetectId, detect.lintComputerNodeId, personId, parameters);
        }
    }
}
