using System;

namespace Mimerex.API.AM.Model;

/// <summary>
/// An unsigned handover protocol (asset transfer document) with the reminder e-mails it is due
/// for (HandoverProtocolNotificationsRepository.GetNotificationsToSend). The technician is the
/// source object's person, the person the destination's; a next date is null when that reminder
/// was already sent, its rule is inactive or its recipient's account is disabled.
/// </summary>
public class HandoverProtocolNotification
{
    /// <summary>Document (protocol) id.</summary>
    public int Id { get; set; }

    public DateTime IssuedDate { get; set; }

    /// <summary>Protocol number.</summary>
    public string IdNumber { get; set; }

    /// <summary>Memo of the protocol.</summary>
    public string Note { get; set; }

    public int TechnicianObjectId { get; set; }

    public string TechnicianName { get; set; }

    public string TechnicianEmail { get; set; }

    public int TechnicianLocaleId { get; set; }

    public string TechnicianTimeZone { get; set; }

    public string PersonName { get; set; }

    public string PersonEmail { get; set; }

    public int PersonLocaleId { get; set; }

    public string PersonTimeZone { get; set; }

    /// <summary>Person id of the receiving person's manager; null without one.</summary>
    public int? ManagerId { get; set; }

    public string ManagerEmail { get; set; }

    public int ManagerLocaleId { get; set; }

    public string ManagerTimeZone { get; set; }

    /// <summary>Days after issue for the reminder to the person (rule 2); null when the rule is inactive.</summary>
    public int? AlertPersonAfterDays { get; set; }

    /// <summary>Days after issue for the reminder to the technician (rule 3).</summary>
    public int? AlertTechnicianAfterDays { get; set; }

    /// <summary>Days after issue for the reminder to the team (rule 4).</summary>
    public int? AlertTeamAfterDays { get; set; }

    /// <summary>Days after issue for the reminder to the manager (rule 5).</summary>
    public int? AlertManagerAfterDays { get; set; }

    public DateTime? AlertPersonNextDate { get; set; }

    public DateTime? AlertTechnicianNextDate { get; set; }

    /// <summary>Team reminders repeat: after the last one, the next falls RepeatTeamAlertAfterDays later.</summary>
    public DateTime? AlertTeamNextDate { get; set; }

    public DateTime? AlertManagerNextDate { get; set; }
}
