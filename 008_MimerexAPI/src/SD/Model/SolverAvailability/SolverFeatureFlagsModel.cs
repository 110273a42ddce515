/*
 * Per-person switches for auto replies, calendar and shifts; each flag is false unless set.
 */
namespace Mimerex.API.SD.Model.SolverAvailability
{
    public class SolverFeatureFlagsModel
    {
        public int PersonId { get; set; }
        public bool AutoRepliesEnabled { get; set; }
        public bool CalendarEnabled { get; set; }
        public bool ShiftsEnabled { get; set; }
    }
}
