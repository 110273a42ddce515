/*
 * Maps a JSON object with "csy" and "enu" keys, each holding a subject and a body, onto two
 * localization objects through System.Text.Json property names.
 */
using System.Text.Json.Serialization;

namespace Mimerex.API.SD.Model
{
    public class ReportIncidentsNukibEmailTemplateModel
    {
        [JsonPropertyName("csy")]
        public IncidentReportLocalization Csy { get; set; }

        [JsonPropertyName("enu")]
        public IncidentReportLocalization Enu { get; set; }
    }

    public class IncidentReportLocalization
    {
        [JsonPropertyName("subject")]
        public string Subject { get; set; }

        [JsonPropertyName("body")]
        public string Body { get; set; }
    }

}
