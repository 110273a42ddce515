using Mimerex.API.Common.Model;

namespace Mimerex.Service.Models.Telemetry
{
	/// <summary>
	/// Telemetry payload. Version is the format version, "1.0", and is separate from
	/// MimerexVersion.
	/// </summary>
	internal class Telemetry
	{
		public string Version { get; set; } = "1.0";
		public string? Customer { get; set; }
		public string? Database { get; set; }
		public string? MimerexVersion { get; set; }
		public DateTime? Date { get; set; }
		public IEnumerable<TelemetryData>? Data { get; set; }
	}
}
