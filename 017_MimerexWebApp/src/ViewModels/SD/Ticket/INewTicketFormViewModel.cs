/*
 * Contract for new ticket form view models: the columns and sections to render, the chosen section
 * id, the values the form binds, and the priority, impact and urgency select lists.
 */
using Mimerex.WebApp.Models.Admin.FormEditor;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Mimerex.WebApp.ViewModels.SD.Ticket;

public interface INewTicketFormViewModel
{
    IEnumerable<NewTicketFormColumnExtended> Columns { get; }
    List<NewTicketFormSectionModel> Sections { get; }

    int liHdTicketHdSectionId { get; }

    string sHdTicketDeviceCode { get; set; }

    int? RelatedAccountId { get; set; }

    string Objects { get; set; }
    string ObjectsFieldName { get; }

    /// <summary>
    /// These three are nullable so a form can post with none chosen; each pairs with a get-only
    /// list below.
    /// </summary>
    int? Priority { get; set; }
    int? Impact { get; set; }
    int? Urgency { get; set; }

    IEnumerable<SelectListItem> PriorityList { get; }
    IEnumerable<SelectListItem> ImpactList { get; }
    IEnumerable<SelectListItem> UrgencyList { get; }
}
