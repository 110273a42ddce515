/*
 * Time range with optional ends; Length reads both values and throws InvalidOperationException
 * when either is null.
 */
namespace Mimerex.API.SD.Model.SolverAvailability
{
    public class DateTimeRangeModel
    {
        public DateTime? Start { get; set; }
        public DateTime? End { get; set; }
        public bool IsEmpty { get; set; }
        public TimeSpan? Length => End.Value - Start.Value;
    }
}
