/*
 * Declares an internal contract for SAM alerts: reading configuration and activation state,
 * inserting alerts, and fetching the alerts to send asynchronously.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Repository.Interfaces;

internal interface ISamAlertsRepository
{
    bool ExistsAnyAlternativeApprovedSoftware();
    Task<IEnumerable<AM.Model.SamAlert>> GetAlertsToSend();
    SamAlertConfig GetConfig();
    void Insert(SamAlert samAlert);
    bool IsActivated();
}
