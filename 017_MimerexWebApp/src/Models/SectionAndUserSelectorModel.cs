/*
 * Holds the service section and requester chosen on a new-ticket form. It is created either empty
 * or from HTTP request parameters, and the second constructor chains to the first for defaults.
 * The RequesterPerson and liHdTicketUserPersonId setters keep the person object, the person id and
 * UnregisteredUser in step with each other. Setting either one therefore changes the other two.
 */
using System;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Microsoft.AspNetCore.Http;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.ViewModels.SD.Ticket.TicketRelation;
using System.ComponentModel.DataAnnotations;

namespace Mimerex.WebApp.Models;

public class SectionAndUserSelectorModel
{
    /// <summary>
    /// Set to true only when the request names no requester, so the current person is used instead.
    /// </summary>
    protected bool ServiceCatalog;
    protected tPerson _RequesterPerson;

    /// <summary>
    /// FAQ article selection wrapper for the form
    /// </summary>
    public FAQModelWrapper FAQModelWrapper;
    protected int _liHdTicketUserPersonId;
    public Guid UniqueUploadId { get; set; }
    public bool ShowFAQ = true;

    /// <summary>
    /// View model of a selected relation on a form. Or null when no relation is selected (model created new).
    /// </summary>
    public TicketRelationViewModel Relation;

    /// <summary>
    /// The assignments run through the property setters. Setting liHdTicketUserPersonId to 0 clears
    /// the requester person. CurrentPersonId and GuestPersonId are captured once here, and every
    /// instance gets its own upload Guid.
    /// </summary>
    public SectionAndUserSelectorModel()
    {
        UnregisteredUser = false;
        liHdTicketUserPersonId = 0;
        liHdTicketHdSectionId = 0;
        LinkedTicketId = 0;
        RelCompositeId = 0;
        Relation = null;
        RequestedForEnabled = false;
        RequestedForSuggestionHelper = null;
        CurrentPersonId = PersonPrincipal.CurrentPersonId;
        GuestPersonId = tPerson.GetGuestPersonId();
        UniqueUploadId = Guid.NewGuid();
    }

    public SectionAndUserSelectorModel(HttpContext Context) : this()
    {
        string section_Id = Context.GetParam("sectionId");
        // TryParse leaves 0 on a missing or non-numeric value, and only a positive id replaces the
        // default 0.
        int.TryParse(section_Id, out int sectionId);
        if (sectionId > 0)
            this.liHdTicketHdSectionId = sectionId;
        FAQModelWrapper = new FAQModelWrapper();
        FAQModelWrapper.SectionId = this.liHdTicketHdSectionId;
        UnregisteredUser = Context.GetCheckboxValue("UnregisteredUser");

        // The requester source follows a fixed order: the unregistered checkbox, then
        // liHdTicketUserPersonId, then personId, then the current person. int.Parse throws
        // FormatException for a value that is non-empty but not numeric. Each id assignment loads
        // the person through the setter. For example, a ticked checkbox loads the guest person,
        // and UnregisteredUser then takes that record's bPersonGuest.
        if (UnregisteredUser)
            this.liHdTicketUserPersonId = tPerson.GetGuestPersonId();
        else if(!string.IsNullOrEmpty(Context.GetParam("liHdTicketUserPersonId")))
            this.liHdTicketUserPersonId = int.Parse(Context.GetParam("liHdTicketUserPersonId"));
        else if (!string.IsNullOrEmpty(Context.GetParam("personId")))
            this.liHdTicketUserPersonId = int.Parse(Context.GetParam("personId"));
        else
        {
            RequesterPerson = PersonPrincipal.CurrentPerson;
            ServiceCatalog = true;
        }

        string lt_Id = Context.GetParam("linkedTicketId");
        int.TryParse(lt_Id, out int ltId);
        if (ltId > 0)
            this.LinkedTicketId = ltId;
        string rc_Id = Context.GetParam("relCompositeId");
        int.TryParse(rc_Id, out int rc);
        if (rc > 0)
            this.RelCompositeId = rc;
        Objects = Context.GetParam("objects");

        RequestedForEnabled = Context.GetCheckboxValue("RequestedForEnabled");
        string requestedForSuggestionHelperId = Context.GetParam("RequestedForSuggestionHelper");
        // Only a positive integer is kept. Input such as "0" or "abc" yields null.
        if (int.TryParse(requestedForSuggestionHelperId, out int requestedForSuggestionHelper) && requestedForSuggestionHelper > 0)
        {
            this.RequestedForSuggestionHelper = requestedForSuggestionHelper;
        }
        else
        {
            this.RequestedForSuggestionHelper = null;
        }
    }

    public tPerson RequesterPerson
    {
        get => _RequesterPerson;
        // The backing id field is written directly, so the person is not loaded again. An id of 0
        // or less marks the requester as unregistered. A null person clears the id but leaves
        // UnregisteredUser as it was.
        set
        {
            _RequesterPerson = value;
            if (value != null)
            {
                _liHdTicketUserPersonId = value.iPersonId;
                if (value.iPersonId > 0)
                    UnregisteredUser = false;
                else
                    UnregisteredUser = true;
            }
            else
                _liHdTicketUserPersonId = 0;
        }
    }

    public bool UnregisteredUser { get; set; }

    [Display(Name = nameof(Localization.Requester), ResourceType = typeof(Localization))]
    public int liHdTicketUserPersonId
    {
        get => _liHdTicketUserPersonId;
        // A positive id loads the person and copies its guest flag into UnregisteredUser. An id of
        // 0 or less only clears the person object.
        set
        {
            _liHdTicketUserPersonId = value;
            if (value > 0)
            {
                _RequesterPerson = tPerson.Get(value);
                UnregisteredUser = _RequesterPerson.bPersonGuest;
            }
            else
                _RequesterPerson = null;
        }
    }

    [Display(Name = nameof(Localization.Service), ResourceType = typeof(Localization))]
    public int liHdTicketHdSectionId
    {
        get; set;
    }

    public int LinkedTicketId { get; set; }
    public int RelCompositeId { get; set; }
    public string Objects { get; set; }
    public bool RequestedForEnabled { get; set; }
    public int? RequestedForSuggestionHelper { get; set; }
    public int CurrentPersonId { get; }
    public int GuestPersonId { get; }

    public bool ShowRequestedFor(int personId) => tPerson.IsPersonTicketRequesterAuthority(personId);

    /// <summary>
    /// Gives "name (message tag)" for a linked ticket, or an empty string when no positive
    /// LinkedTicketId is set.
    /// </summary>
    public string getLinkedTicketTagName()
    {
        if (LinkedTicketId > 0)
        {
            var ticket = tHdTicket.Get(LinkedTicketId);
            return ticket.sHdTicket + " (" + ticket.sHdTicketMessageTag + ")";
        }
        return string.Empty;
    }

    public bool IsServiceCatalog()
    {
        return ServiceCatalog;
    }
}
