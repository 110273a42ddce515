/*
 * One named telemetry entry, with nullable int, string, date, bool and JSON slots for its value.
 */
namespace Mimerex.Service.Models.Telemetry;

internal class TelemetryData
{
    public string Name { get; set; }
    public int? IntValue { get; set; }
    public string StringValue { get; set; }
    public DateTime? DateValue { get; set; }
    public bool? BoolValue { get; set; }
    public string JsonValue { get; set; }
}
