/*
 * One shift for a person, with optional start and end times.
 */
namespace Mimerex.API.SD.Model.SolverAvailability
{
    public class ShiftInfoModel
    {
        public int PersonId { get; set; }
        public DateTime? Start { get; set; }
        public DateTime? End { get; set; }
    }
}
