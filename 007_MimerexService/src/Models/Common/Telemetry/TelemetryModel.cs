/*
 * Telemetry payload naming the customer, database and program version. Version defaults to "1.0",
 * Date is optional, and Data holds the collected TelemetryData items.
 */
using Mimerex.API.Common.Model;
using System;
using System.Collections.Generic;

namespace Mimerex.Service.Models.Common.Telemetry;

internal class TelemetryModel
{
    public string Customer { get; set; } = null!;
    public string Database { get; set; } = null!;
    public string MimerexVersion { get; set; } = null!;
    public string Version { get; set; } = "1.0";
    public DateTime? Date { get; set; }

    public IEnumerable<TelemetryData> Data { get; set; } = null!;
}
