/*
 * Declares reads of ticket header, detail and base data, the system mail address list, and a check
 * for solver groups in a section.
 */
using Mimerex.RestApi.Models;

namespace Mimerex.RestApi.Repositories.Addins.Interfaces;

/// <summary>
/// Internal, so it is visible only inside its own assembly.
/// </summary>
internal interface IOutlookAddinRepository
{    
    Task<TicketHeaderModel> GetTicketHeaderDataAsync(int ticketId, int localeId, CancellationToken cancellationToken);
    Task<TicketDetailModel> GetTicketGeneralDataAsync(int ticketId, int localeId, CancellationToken cancellationToken);
    /// <summary>
    /// Unlike the header and detail reads, this one takes no locale id.
    /// </summary>
    Task<TicketBaseData> GetTicketBaseDataAsync(int ticketId, CancellationToken cancellationToken);
    Task<IEnumerable<string>> GetSystemMailAddressListAsync();
    Task<bool> SectionHasSolverGroups(int sectionId);
}
