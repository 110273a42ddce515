using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Repository.Interfaces
{
    /// <summary>
    /// Represents repository handling database layer for SLA EF model.
    /// </summary>
    public interface ISlaRepository
    {
        /// <summary>
        /// Returns SLA by ID.
        /// </summary>
        /// <param name="slaId">SLA ID</param>
        /// <returns>SLA</returns>
        tSla GetById(int slaId);

        /// <summary>
        /// Returns localized SLA by ID.
        /// </summary>
        /// <param name="slaId">SLA ID</param>
        /// <param name="language">Culture of item</param>
        /// <returns>Localized SLA</returns>
        vSlaLoc GetByIdLocalized(int slaId, CultureInfo language);

        /// <summary>Gets the sla by impact urgency.</summary>
        /// <param name="impactId">The impact id</param>
        /// <param name="urgencyId">The urgency id</param>
        /// <param name="sectionId">The section id</param>
        /// <param name="personId">The person id</param>
        /// <returns>Identifier</returns>
        int GetByImpactUrgency(int impactId, int urgencyId, int sectionId, int personId);

        /// <summary>
        /// Returns SLA by name.
        /// </summary>
        /// <param name="name">SLA name</param>
        /// <param name="localeId">Selected language</param>
        /// <returns>SLA</returns>
        tSla GetByNameLocalized(string name, int localeId);

        /// <summary>
        /// Updates existing SLA data.
        /// </summary>
        /// <param name="sla">SLA object</param>
        void Update(tSla sla);

        /// <summary>
        /// Updates localisation for SLA title.
        /// </summary>
        /// <param name="slaId">SLA Id</param>
        void UpdateLocalizationForSlaName(int slaId);

        /// <summary>
        /// Updates localisation for SLA description.
        /// </summary>
        /// <param name="slaId">SLA Id</param>
        void UpdateLocalizationForSlaDescription(int slaId);

        /// <summary>Recalculates first reaction time, deadlines and they`s ticket alerts.</summary>
        Task RecalculateFirstReactionAsync(IEnumerable<int> ticketIds, int? liOpeningHoursId, double? nSlaReactionHours, CancellationToken cancellationToken);

        /// <summary>Recalculates deadline and they`s ticket alerts.</summary>
        Task RecalculateDeadlineAsync(IEnumerable<int> ticketIds, int? openingHoursId, double? slaDeadlineHours, CancellationToken cancellationToken);

        /// <summary>Updates delay time if ticket SLA is shifted.</summary>
        Task UpdateShiftedDeadlineAsync(IEnumerable<int> ticketIds, IEnumerable<int> ticketAlertTypeIds, CancellationToken cancellationToken);

        /// <summary>Update ticket internal and response target to current value from SLA calendar.</summary>
        Task UpdateTicketHoursToCurrentTargetAsync(CancellationToken cancellationToken);
    }
}
