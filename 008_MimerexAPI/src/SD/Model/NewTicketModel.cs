using System;
using System.Collections.Generic;
using Mimerex.API.Common;
using Mimerex.API.Common.Exceptions;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Resources;
using Mimerex.API.SD.Exceptions;

namespace Mimerex.API.SD.Model;

/// <summary>
/// What CreateTicketService.Create needs to create a ticket: the ticket row, its description,
/// custom values, linked objects, the first act and the switches of the creation steps.
/// </summary>
public class NewTicketModel
{
    public tHdTicket Ticket { get; set; }
    public HtmlTextModel Description { get; set; }
    public CustomColumnsModel CustomColumns { get; set; }
    public IEnumerable<int> LinkedObjects { get; set; }
    public InitialActSettings InitialActModel { get; set; }

    /// <summary>Copies the requester's contact data onto the ticket where the ticket has none.</summary>
    public bool LoadRequesterData { get; set; }
    public bool CreateSubjectFromTemplate { get; set; }
    public bool SendNotification { get; set; } = true;
    public bool AssignSolver { get; set; } = true;
    public bool AssignSolverGroupViaAW { get; set; }
    /// <summary>Columns the section's ticket type does not use are nulled on the new ticket.</summary>
    public bool NullColumnsNotSetOnProcess { get; set; } = true;
    public bool IgnoreRequiredColumns { get; set; }
    /// <summary>Skips the check that the requester may use the section.</summary>
    public bool IgnoreRights { get; set; }
    public bool InsertToMainSolverServiceUsage { get; set; }
    public bool ProcessIncommmingMessageRules { get; set; }
    public string IncommingMessageSender { get; set; }

    /// <summary>
    /// Checks the section, requester and SLA and fills what the caller left unset: requester 0 is
    /// the guest, requested-for 0 is the requester, impact and urgency 0 take the default values,
    /// priority takes the default, and SLA 0 (or one the requester may not use in the section) is
    /// the SLA of impact and urgency or else the requester's default SLA in the section.
    /// </summary>
    /// <exception cref="ArgumentException">No ticket, or its section does not exist.</exception>
    /// <exception cref="MissingPermissionException">The requester may not use the section.</exception>
    /// <exception cref="SlaAccessException">The requester or requested-for person has no SLA in the section.</exception>
    public void ValidateAndSetDefaults(IColumnValueService columnValueService, IPersonRepository personRepository, ISlaRepository slaRepository,
        ISectionRepository sectionRepository, ITicketRepository ticketRepository, IAccountRepository accountRepository, IPersonRightsService personRightsService)
    {
        if (Ticket == null)
            throw new ArgumentException("New ticket model has no ticket.");

        int sectionId = Ticket.liHdTicketHdSectionId;
        if (!sectionRepository.Exists(sectionId))
            throw new ArgumentException(Localization.SectionDoesNotExist, nameof(Ticket.liHdTicketHdSectionId));

        if (Ticket.liHdTicketUserPersonId == 0)
            Ticket.liHdTicketUserPersonId = personRepository.GetGuest().iPersonId;
        SetRequestedForValue(Ticket.RequestedForPersonId);

        tPerson requester = personRepository.GetById(Ticket.liHdTicketUserPersonId)
            ?? throw new ArgumentException($"Person with ID {Ticket.liHdTicketUserPersonId} does not exist.");

        if (!IgnoreRights && !personRightsService.IsSectionRoleMember(requester.iPersonId, sectionId, PersonRights.SectionRoles.Requester))
            throw new MissingPermissionException(Localization.YourRequestWasRejectedBecauseYouAreNotPermittedToUseThisServiceDotBrBr);

        if (LoadRequesterData && !requester.bPersonGuest)
            LoadRequester(requester, accountRepository);

        if (Ticket.Impact == 0)
            Ticket.Impact = columnValueService.GetDefaultImpact()?.iColumnValueId ?? 0;
        if (Ticket.Urgency == 0)
            Ticket.Urgency = columnValueService.GetDefaultUrgency()?.iColumnValueId ?? 0;
        if ((Ticket.Priority ?? 0) == 0)
            Ticket.Priority = columnValueService.GetDefaultPriority()?.iColumnValueId;

        // The SLA is chosen as a move to another section chooses it.
        int slaId = Ticket.liHdTicketSlaId;
        if (slaId == 0 && sectionRepository.HaveAnyColumn(sectionId, new[] { nameof(Ticket.Impact), nameof(Ticket.Urgency) }))
            slaId = slaRepository.GetByImpactUrgency(Ticket.Impact, Ticket.Urgency, sectionId, requester.iPersonId);
        if (slaId == 0 || !personRepository.HasSlaInSection(requester.iPersonId, slaId, sectionId))
        {
            tSla defaultSla = personRepository.GetDefaultSlaInSection(requester.iPersonId, sectionId)
                ?? throw new SlaAccessException(Localization.RequesterOrRequestedForNotHaveThisSlaForService);
            slaId = defaultSla.iSlaId;
        }
        if (Ticket.RequestedForPersonId != requester.iPersonId
            && !personRepository.HasSlaInSection(Ticket.RequestedForPersonId, slaId, sectionId)
            && personRepository.GetDefaultSlaInSection(Ticket.RequestedForPersonId, sectionId) is null)
        {
            throw new SlaAccessException(Localization.RequesterOrRequestedForNotHaveThisSlaForService);
        }
        Ticket.liHdTicketSlaId = slaId;

        Description ??= new HtmlTextModel(string.Empty);
        InitialActModel ??= new InitialActSettings();
        InitialActModel.ActAuthor ??= requester;
    }

    private void LoadRequester(tPerson requester, IAccountRepository accountRepository)
    {
        static string Fill(string value, string personValue) => string.IsNullOrEmpty(value) ? personValue : value;

        Ticket.sHdTicketUser = Fill(Ticket.sHdTicketUser, requester.sPerson);
        Ticket.sHdTicketUserEmail = Fill(Ticket.sHdTicketUserEmail, requester.sPersonEmail);
        Ticket.UserEmail2 = Fill(Ticket.UserEmail2, requester.Email2);
        Ticket.sHdTicketUserPhone = Fill(Ticket.sHdTicketUserPhone, requester.sPersonPhone);
        Ticket.UserPhone2 = Fill(Ticket.UserPhone2, requester.Phone2);
        Ticket.sHdTicketUserMobile = Fill(Ticket.sHdTicketUserMobile, requester.sPersonMobile);
        Ticket.sHdTicketUserDepartment = Fill(Ticket.sHdTicketUserDepartment, requester.sPersonDepartment);
        Ticket.sHdTicketUserOffice = Fill(Ticket.sHdTicketUserOffice, requester.sPersonOffice);
        Ticket.sHdTicketUserWorkPosition = Fill(Ticket.sHdTicketUserWorkPosition, requester.sPersonWorkPosition);
        Ticket.mHdTicketUserContact = Fill(Ticket.mHdTicketUserContact, requester.mPersonContact);
        if (string.IsNullOrEmpty(Ticket.sHdTicketUserCompany))
            Ticket.sHdTicketUserCompany = requester.liAccountId != null ? accountRepository.GetById(requester.liAccountId.Value)?.sAccount : requester.sPersonCompany;
    }

    public void SetNewTicketId(int newTicketId)
    {
        Ticket.iHdTicketId = newTicketId;
    }

    /// <summary>0 (not given) makes the requester the requested-for person.</summary>
    public void SetRequestedForValue(int requestedForPersonId)
    {
        Ticket.RequestedForPersonId = requestedForPersonId != 0 ? requestedForPersonId : Ticket.liHdTicketUserPersonId;
    }

    /// <summary>An empty subject is replaced by the text for an empty ticket name.</summary>
    public void CheckEmptySubject()
    {
        if (string.IsNullOrWhiteSpace(Ticket.sHdTicket))
            Ticket.sHdTicket = Localization.ReplacementOfEmptyTicketName;
    }

    /// <summary>
    /// Trims the subject to the 1023 characters of tHdTicket.sHdTicket; the first act takes it as
    /// its name unless the caller named the act.
    /// </summary>
    public void TrimSubject()
    {
        Ticket.sHdTicket = Ticket.sHdTicket.Trim();
        if (Ticket.sHdTicket.Length > 1023)
            Ticket.sHdTicket = Ticket.sHdTicket.Substring(0, 1023);
        if (InitialActModel != null && string.IsNullOrEmpty(InitialActModel.ActName))
            InitialActModel.ActName = Ticket.sHdTicket;
    }
}
