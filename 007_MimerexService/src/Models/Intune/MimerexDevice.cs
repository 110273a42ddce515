/*
 * Extends the node table model with an Intune check-in time, user principal name and Intune device
 * id.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.Service.Models.Intune;

internal class MimerexDevice: tblNode
{
    public DateTime? IntuneLastCheckIn { get; set; }
    public string? UserPrincipalName { get; set; }
    public string? IntuneDeviceId { get; set; }
}
