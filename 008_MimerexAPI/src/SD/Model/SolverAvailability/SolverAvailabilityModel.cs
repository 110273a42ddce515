/*
 * Pairs a tPerson with an AvailabilityModel, a positional record whose calendar update time, delta
 * link, delta start and end, and shift update time all default to null.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Model.SolverAvailability
{
    public class SolverAvailabilityModel
    {
        public tPerson Person { get; set; }
        public AvailabilityModel Availability { get; set; }

        public record AvailabilityModel(
            DateTime? CalendarLastUpdate = null,
            string? CalendarDeltaLink = null,
            DateTime? CalendarDeltaStart = null,
            DateTime? CalendarDeltaEnd = null,
            DateTime? ShiftsLastUpdate = null);
    }
}
