/*
 * Maps a numeric health state to an icon class string and keeps the tooltip and ID for display.
 * The constructor matches the ID against the Health values 1 to 5; any other value leaves
 * IconClass null.
 */
namespace Mimerex.WebApp.ViewModels
{
    public class ObjectHealthViewModel
    {
        public string? IconClass { get; set; }

        public string Tooltip { get; set; }

        public int Id { get; set; }

        public ObjectHealthViewModel(int id, string tooltip)
        {
            Id = id;
            Tooltip = tooltip;
            // Colour marks severity: Change and Incident are yellow, while LinkedIncident and
            // CriticalIncident are red. Incident and LinkedIncident share the same error icon and
            // differ only in colour.
            switch (id)
            {
                case (int)Health.Ok:
                    IconClass = "checkmark_circle_20_filled health__icon-green";
                    break;
                case (int)Health.Change:
                    IconClass = "arrow_sync_circle_20_filled health__icon-yellow";
                    break;
                case (int)Health.Incident:
                    IconClass = "error_circle_20_filled health__icon-yellow";
                    break;
                case (int)Health.LinkedIncident:
                    IconClass = "error_circle_20_filled health__icon-red";
                    break;
                case (int)Health.CriticalIncident:
                    IconClass = "dismiss_circle_20_filled health__icon-red";
                    break;
            }
        }

        public enum Health
        {
            Ok = 1,
            Change = 2,
            Incident = 3,
            LinkedIncident = 4,
            CriticalIncident = 5
        }
    }
}
