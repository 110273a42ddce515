/*
 * One named telemetry value with a nullable slot for each kind: int, string, date, bool or JSON
 * text.
 */
using System;

namespace Mimerex.API.Common.Model
{
    public class TelemetryData
    {
        public string Name { get; set; }
        public int? IntValue { get; set; }
        public string StringValue { get; set; }
        public DateTime? DateValue { get; set; }
        public bool? BoolValue { get; set; }
        public string JsonValue { get; set; }
    }
}
