/*
 * Backs the new-ticket form: bound ticket fields, select lists built from the current priority,
 * impact and urgency, and custom form columns. PrepareFormDataAsync must run after
 * liHdTicketHdSectionId and Columns are set. It splits the user columns and the service's text
 * blocks into ordered form sections and puts them in Sections. ToApiTicket then hands the bound
 * values to TicketMapper to build the API ticket.
 */
using System.ComponentModel.DataAnnotations;
using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Mappers.SD;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Admin.FormEditor;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.SD.FormEditor.Interfaces;
using Microsoft.AspNetCore.Mvc.Rendering;
using Newtonsoft.Json;

namespace Mimerex.WebApp.ViewModels.SD.Ticket;

public class NewTicketViewModel : INewTicketFormViewModel
{
    public string FormCaption { get; set; }

    public bool Popup { get; set; }

    public string ObjectsFieldName { get; set; }

    [Display(Name = nameof(Localization.Service), ResourceType = typeof(Localization))]
    public int liHdTicketHdSectionId { get; set; }

    [Display(Name = nameof(Localization.Requester), ResourceType = typeof(Localization))]
    public int liHdTicketUserPersonId { get; set; }

    [Display(Name = nameof(Localization.SLA), ResourceType = typeof(Localization))]
    public int liHdTicketSlaId { get; set; }

    [Display(Name = nameof(Localization.Subject), ResourceType = typeof(Localization))]
    public string sHdTicket { get; set; }

    [Display(Name = nameof(Localization.Notes), ResourceType = typeof(Localization))]
    public string mHdTicketNotice { get; set; }

    [Display(Name = nameof(Localization.Description), ResourceType = typeof(Localization))]
    public string RequestDescription { get; set; }

    public Guid uploadGuid { get; set; }

    public Guid UniqueUploadId { get; set; }

    public int? Priority { get; set; }
    
    /// <summary>
    /// Rebuilt on every read from the current Priority, so the preselected item follows later
    /// changes to it.
    /// </summary>
    public IEnumerable<SelectListItem> PriorityList => tHdTicket.GetPriorityList(Priority);

    public int? Impact { get; set; }

    public IEnumerable<SelectListItem> ImpactList => tHdTicket.GetImpactList(Impact);

    public int? Urgency { get; set; }

    public IEnumerable<SelectListItem> UrgencyList => tHdTicket.GetUrgencyList(Urgency);

    [Display(Name = nameof(Localization.RelatedAccount), ResourceType = typeof(Localization))]
    public int? RelatedAccountId { get; set; }

    [Display(Name = nameof(Localization.Objects), ResourceType = typeof(Localization))]
    public string Objects { get; set; }

    [Display(Name = nameof(Localization.DeviceCode), ResourceType = typeof(Localization))]
    public string sHdTicketDeviceCode { get; set; }

    [Display(Name = nameof(Localization.Attachments), ResourceType = typeof(Localization))]
    public AttachmentsModel Attachments { get; set; }

    public IEnumerable<NewTicketFormColumnExtended> Columns { get; set; }

    public bool ShowRequestedFor { get; set; }

    public int RequestedForPersonId { get; set; }

    public bool RequestedForEnabled { get; set; }

    public int? RequestedForSuggestionHelper { get; set; }

    public int? RequesterAccountId { get; set; }

    public string UserSignature { get; set; }

    public WorkTimeCostModel Cost { get; set; }

    public bool IsRequesterShared { get; set; }

    public string Javascript { get; set; }

    public string CustomDescriptionFieldName { get; set; }

    /// <summary>
    /// With no columns it returns at once and Sections keeps its previous value. Otherwise Sections
    /// becomes the passed list itself, so the caller's list is changed in place: columns and blocks
    /// are appended to each section and a static section may be inserted at index 0.
    /// </summary>
    public async Task PrepareFormDataAsync(int localeId, List<NewTicketFormSectionModel> sections, CancellationToken cancellationToken, bool prepareColumns = true)
    {
        if (Columns == null || Columns.Count() == 0)
        {
            return;
        }

        // A section id with no matching section leaves ObjectsFieldName null.
        var section = tHdSection.Get(liHdTicketHdSectionId);
        ObjectsFieldName = section?.ObjectsFieldName;

        if (prepareColumns)
        {
            // When prepareColumns is false, Columns is used exactly as supplied.
            Columns = NewTicketFormColumnExtended.PrepareCustomColumns(liHdTicketHdSectionId, Columns);
        }

        // Only user-type columns are laid out into sections; this query is lazy and re-filters
        // Columns on each enumeration.
        var columns = Columns.Where(x => x.ColumnType == tHdSection.FormColumnType.User);
        Sections = sections;

        var service = DIContainerAccessor.Get<INewTicketSectionFormService>();
        var textBlocks = (await service.GetTextBlocksBySectionIdAsync(liHdTicketHdSectionId, localeId, cancellationToken)).ToList();
        foreach (var textBlock in textBlocks)
        {
            // Each pair's second item is replaced in the HTML with a URL to the Document
            // controller's Get action, using the first item as Id.
            var cids = AttachmentHelper.GetCIDsFromHtml(textBlock.TextHtml);
            foreach (var cid in cids)
            {
                var routeValues = new Microsoft.AspNetCore.Routing.RouteValueDictionary { ["Id"] = cid.Item1 };
                textBlock.TextHtml = textBlock.TextHtml.Replace(cid.Item2, UrlHelper.DefaultAction("Get", "Document", routeValues));
            }
        }

        // Taken from the last user column in Columns order, or 0 when there is none.
        var maxOrder = columns.LastOrDefault()?.Order ?? 0;
        // Without sections, the bound covers everything. For example, maxOrder 5 and 2 text blocks
        // give 8, so the static part takes columns 0–7.
        int nextSectionOrder = Sections.Any() ? Sections.First().Order : maxOrder + textBlocks.Count + 1;
        var staticSection = new NewTicketFormSectionModel();
        var firstColumnOrder = columns.FirstOrDefault()?.Order ?? 0;
        // The leading static section is built only when the first user column has Order 0, or when
        // there are no user columns at all.
        if (firstColumnOrder == 0)
        {
            staticSection.Columns = columns.Where(x => x.Order >= 0 && x.Order < nextSectionOrder).ToList();
            // Blocks use an inclusive upper bound and columns an exclusive one. A block whose
            // Order equals the first section's Order therefore also matches that section's filter
            // below.
            staticSection.TextBlocks = textBlocks.Where(x => x.Order >= 0 && x.Order <= nextSectionOrder).ToList();
            staticSection.Items.AddRange(staticSection.Columns);
            staticSection.Items.AddRange(staticSection.TextBlocks);
            // Columns and text blocks are interleaved by Order, with Column breaking ties.
            staticSection.Items = staticSection.Items.OrderBy(x => x.Order).ThenBy(x => x.Column).ToList();
            staticSection.StaticColumns = true;
        }

        if (Sections.Any())
        {
            foreach(var formSection in Sections)
            {
                // A section's range ends at the next section with a higher Order, or at maxOrder +
                // 1. For example, sections at 3 and 7 with maxOrder 10 take user columns 4–6 and
                // 8–10.
                var nextSection = Sections.FirstOrDefault(x => x.Order > formSection.Order);
                nextSectionOrder = nextSection?.Order ?? maxOrder + 1;
                // Columns strictly between two section orders belong to the earlier section; a
                // column whose Order equals a section's Order lands in none.
                var cols = columns.Where(col => col.Order > formSection.Order && col.Order < nextSectionOrder);
                // The second condition keeps every later block in the last section.
                var blocks = textBlocks.Where(block => block.Order >= formSection.Order && (block.Order <= nextSectionOrder || nextSection == null)).ToList();
                formSection.Columns.AddRange(cols);
                formSection.TextBlocks.AddRange(blocks);
                formSection.Items.AddRange(cols);
                formSection.Items.AddRange(blocks);
                formSection.Items = formSection.Items.OrderBy(x => x.Order).ThenBy(x => x.Column).ToList();
            }
        }

        // An empty static section is dropped, so Sections only gains a leading entry when it holds
        // content.
        if (staticSection.Columns.Any() || staticSection.TextBlocks.Any())
        {
            Sections.Insert(0, staticSection);
        }
    }

    /// <summary>
    /// True when any column is of SLA, System or Others type; null or empty Columns give false.
    /// </summary>
    public bool ShowOtherSection
    {
        get
        {

            if (Columns != null && Columns.Any())
            {
                bool hasSystemColumns = Columns.Any(c => c.ColumnType == tHdSection.FormColumnType.SLA);
                bool hasCustomColumns = Columns.Any(c => c.ColumnType == tHdSection.FormColumnType.System);
                bool hasOtherColumns = Columns.Any(c => c.ColumnType == tHdSection.FormColumnType.Others); 
                return hasSystemColumns || hasCustomColumns || hasOtherColumns;
            }
            return false;
        }
    }

    /// <summary>
    /// TypeNameHandling.Objects writes each object's .NET type name into the JSON alongside its
    /// values.
    /// </summary>
    public string ColumnsJson => JsonConvert.SerializeObject(Columns, new JsonSerializerSettings()
    {
        TypeNameHandling = TypeNameHandling.Objects
    });

    public API.Common.Model.Database.tHdTicket ToApiTicket()
    {
        return TicketMapper.ToTHdTicket(this);
    }

    /// <summary>
    /// Starts empty, so reads before PrepareFormDataAsync get an empty list rather than null.
    /// </summary>
    public List<NewTicketFormSectionModel> Sections { get; set; } = [];

    public string ServiceLanguageAbbr
    {
        get
        {
            var service = tHdSection.Get(liHdTicketHdSectionId);
            // Falls back to the database default locale when the service is not found or has no
            // default language.
            int localeId = service?.DefaultLanguageId ?? tLocale.GetDefaultDbLocaleId();
            // The id is read as a Windows LCID; for example, 1033 yields "en".
            return new System.Globalization.CultureInfo(localeId).TwoLetterISOLanguageName;
        }
    }

    public const int RequiredRolesForSectionTree = 71;

    public const int RequesterRoleForSectionTree = 16;
}
