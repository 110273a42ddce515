using System;

namespace Mimerex.API.AM.Model;

/// <summary>
/// A software asset management alert to send: the product installed on the computer, the rule
/// and sequence number of the alert, when the earlier alerts went out, and who gets it.
/// </summary>
public class SamAlert
{
    public int ProductId { get; set; }
    public int ComputerId { get; set; }
    public string Product { get; set; }
    public string Computer { get; set; }
    public string AlternateApprovedProduct { get; set; }
    public int SamAlertRuleId { get; set; }
    public int AlertNum { get; set; }
    public DateTime A1SentDate { get; set; }
    public DateTime A2SentDate { get; set; }
    public DateTime A3SentDate { get; set; }
    public string PersonEmail { get; set; }
    public string SuperiorEmail { get; set; }
    public string RolePersonEmail { get; set; }
    public string SwManager { get; set; }
    public string User { get; set; }
}
