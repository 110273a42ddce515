/*
 * Wraps the JSON string passed to its only constructor as JsonData.
 */
namespace Mimerex.WebApp.ViewModels.Admin.Telemetry
{
    public class TelemetryViewModel
    {
        public string JsonData { get; set; }

        public TelemetryViewModel(string jsonData)
        {
            JsonData = jsonData;
        }
    }
}
