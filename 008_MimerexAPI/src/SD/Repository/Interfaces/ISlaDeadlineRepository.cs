using System;

namespace Mimerex.API.SD.Repository.Interfaces
{
    /// <summary>Represents repository handling database layer for SLA from Forward.</summary>
    public interface ISlaDeadlineRepository
    {
        /// <summary>Prolongs date using opening hours time.</summary>
        DateTime? GetDeadline(int? openingHoursId, DateTime fromDate, double? hoursToAdd);
    }
}
