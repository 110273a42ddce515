/*
 * Adds log entries (acts) to service desk tickets and reads them back as REST models. Create
 * checks the request and, when a message id is given, swaps it for the act the Outlook add-in
 * prepares from that message. It then chooses between CreateActFromOA, used for add-in messages
 * with a sender address or when a FromPerson is supplied, and a direct ActAPI.Create call that
 * works out the recipient itself. Both paths end by reloading the new act through GetById, which
 * passes through GetByTicketId to the REST act repository.
 */
using System.Globalization;
using Mimerex.API.Common;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using IActivationKeyService = Mimerex.API.Common.Service.Interfaces.IActivationKeyService;
using Mimerex.API.Internal;
using Mimerex.API.SD;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Global;
using Email = Mimerex.API.Internal.Email;
using Person = Mimerex.API.Common.Person;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Repositories.SD.Interfaces;
using Mimerex.RestApi.Resources;
using Mimerex.RestApi.Services.Addins.Interfaces;
using Mimerex.RestApi.Services.Common.Interfaces;
using Mimerex.RestApi.Services.SD.Interfaces;
using Act = Mimerex.RestApi.Models.SD.Act;
using ActAPI = Mimerex.API.SD.Act;
using TicketAPI = Mimerex.API.SD.Ticket;
using SectionAPI = Mimerex.API.SD.Section;
using IActRepository = Mimerex.RestApi.Repositories.SD.Interfaces.IActRepository;
using ITicketRepository = Mimerex.RestApi.Repositories.SD.Interfaces.ITicketRepository;

namespace Mimerex.RestApi.Services.SD;

public class ActService : Common.BaseService, IActService
{
    private readonly IActRepository actRepository;
    /// <summary>
    /// Used here only to find which ticket an act belongs to when GetById is called without a
    /// ticket id.
    /// </summary>
    private readonly Mimerex.API.SD.Repository.Interfaces.IActRepository apiActRepository;
    private readonly IActivationKeyService activationKeyService;

    private readonly IOutlookAddinService outlookAddinService;
    private readonly IPersonService personService;
    private readonly ITicketRepository ticketRepository;

    public ActService(IActRepository actRepository, Mimerex.API.SD.Repository.Interfaces.IActRepository apiActRepository,
        IActivationKeyService activationKeyService, IOutlookAddinService outlookAddinService,
        IPersonService personService, ITicketRepository ticketRepository)
    {
        this.actRepository = actRepository;
        this.apiActRepository = apiActRepository;
        this.activationKeyService = activationKeyService;
        this.outlookAddinService = outlookAddinService;
        this.personService = personService;
        this.ticketRepository = ticketRepository;
    }

    public async Task<Act> Create(int ticketId, Models.SD.CreateAct act)
    {
        // These checks apply to the request as received; the next lines may replace act with a
        // different object.
        if (act == null || act.Kind == null)
            throw new BadRequestException("Missing or invalid data.");

        // Captured before act is reassigned, so later branches still know the data came from the
        // add-in.
        var preparedFromAddin = act.MessageId != null;
        if (act.MessageId != null) act = await outlookAddinService.PrepareActAsync(act.MessageId);

        var hdTicket = TicketAPI.GetById(ticketId);
        if (hdTicket == null)
            throw new NotFoundException(Localization.TicketDoesNotExistsOrNoRights);

        // True only for a note whose author is a TechnicianAllRequests member of the ticket's
        // section and also the ticket's creator; such notes are created with IgnoreRights set on
        // the direct path.
        var tryFixMessageReferences = act.Kind == Models.SD.ActBase.KindEnum.Note &&
                                      PersonRights.IsSectionRoleMember(PersonPrincipal.CurrentPersonId,
                                          hdTicket.liHdTicketHdSectionId,
                                          PersonRights.SectionRoles.TechnicianAllRequests) &&
                                      await ticketRepository.GetCreatorId(ticketId) == PersonPrincipal.CurrentPersonId;
        var ignoreRights = tryFixMessageReferences;

        tAct apiAct;
        if (act.FromPerson == null)
        {
            // Add-in path: the sender is matched by email; if no unique person matches, a guest
            // person carrying the sender's display name and address is used instead.
            if (preparedFromAddin && !string.IsNullOrEmpty(act.ActMessageId) && !string.IsNullOrEmpty(act.EmailFrom))
            {
                act.IgnoreRights = true;
                act.FromPerson = personService.GetByEmailUnique(act.EmailFrom);
                if (act.FromPerson == null)
                {
                    act.FromPerson = Person.GetGuest();
                    if (!string.IsNullOrEmpty(act.From))
                        act.FromPerson.sPerson = act.From;
                    if (!string.IsNullOrEmpty(act.EmailFrom)) act.FromPerson.sPersonEmail = act.EmailFrom;
                }

                apiAct = CreateActFromOA(ticketId, act);
            }
            else
            {
                var toPersonId = act.ToPersonId;
                string? actTo = null;
                string? actCc = null;

                // For email acts the recipient person is set only for a single To address with an
                // empty Cc, e.g. To "a@x", Cc empty gives the person uniquely matched by "a@x" (or
                // null); two To addresses give null. Other kinds keep ToPersonId from the request.
                if (act.Kind == Models.SD.ActBase.KindEnum.Email)
                {
                    actTo = act.EmailTo;
                    actCc = act.EmailCc;
                    var addressesTo = Email.ParseMulti(actTo, true, true).Item1;
                    var addressesCc = Email.ParseMulti(actCc, true, true).Item1;
                    if (addressesTo.Count == 1 && addressesCc.Count == 0)
                        toPersonId = personService.GetByEmailUnique(addressesTo.First().Address)?.iPersonId;
                    else
                        toPersonId = null;
                }

                // The sender defaults to the current person. Hours become ticks, e.g. TravelHours
                // 1.5 gives 1.5 × 36,000,000,000 = 54,000,000,000 ticks, 1 h 30 min; the long cast
                // drops fractional ticks. Email is sent only for the Email kind.
                apiAct = ActAPI.Create(ticketId,
                    act.Subject,
                    new HtmlTextModel(GetCreateActContent(act), act.Attachments),
                    act.FromPersonId ?? PersonPrincipal.CurrentPersonId,
                    toPersonId, (tActKind.ActKind)act.Kind.Value,
                    new ActCreateSettings
                    {
                        ShowToRequester = act.ShowToRequester,
                        ActCreated = act.Created?.UtcDateTime,
                        ActTo = actTo,
                        ActCc = actCc,
                        Cost = new CostModel
                        {
                            TravelDistance = act.TravelKm,
                            TravelTime = act.TravelHours != null
                                ? TimeSpan.FromTicks((long)(act.TravelHours * TimeSpan.TicksPerHour))
                                : null,
                            WorkTime = act.WorkHours != null
                                ? TimeSpan.FromTicks((long)(act.WorkHours * TimeSpan.TicksPerHour))
                                : null
                        },
                        MessageId = act.ActMessageId,
                        SenderEmail = act.EmailFrom,
                        IgnoreRights = ignoreRights,
                        SendEmail = act.Kind == Models.SD.ActBase.KindEnum.Email,
                        WaitingForUser = act.WaitingForRequester,
                        ActMark = act.Mark == null ? null : (ActMark.ActMarkId)act.Mark.Value
                    });
            }
        }
        else
        {
            // An explicit FromPerson takes the add-in path too; here IgnoreRights comes from the
            // request, not from the computed ignoreRights.
            apiAct = CreateActFromOA(ticketId, act);
        }

        // Passing the ticket id lets GetById skip its own act lookup.
        return await GetById(apiAct.iActId, apiAct.liActHdTicketId);
    }

    private static string GetCreateActContent(Models.SD.CreateAct act)
    {
        // HTML content wins; plain text is converted only when no HTML is given, and an empty
        // string is converted when both are null.
        return act.ContentHtml ?? StringLib.PlainTextToHtml(act.ContentPlain ?? string.Empty);
    }

    /// <summary>
    /// Returns null when no ticket id is given and the act cannot be found; otherwise the first
    /// entry of the detailed list filtered to actId.
    /// </summary>
    public async Task<Act?> GetById(int actId, int? ticketId = null)
    {
        if (ticketId == null)
        {
            ticketId = apiActRepository.GetById(actId)?.liActHdTicketId;

            if (ticketId == null)
            {
                return null;
            }
        }

        var acts =
            await GetByTicketId((int)ticketId, Models.SD.ActsModeEnum.Detailed, actId);

        return acts?.FirstOrDefault()?.Result;
    }

    public async Task<IEnumerable<QueryResult<Act>>> GetByTicketId(int ticketId,
        Models.SD.ActsModeEnum? mode,
        int? specificActId = null, IQueryParams? queryParams = null, bool checkTicketRights = false)
    {
        // The read check runs only on request; GetById calls this with the default false.
        if (checkTicketRights && !PersonRights.CanReadTicket(PersonPrincipal.CurrentPersonId, ticketId))
            throw new ForbiddenException("Insufficient permissions to read this ticket log");

        var acts =
            await actRepository.GetByTicketId(ticketId, mode, specificActId, queryParams);

        return acts;
    }
    
    /// <summary>
    /// Builds the act with the FromPerson object rather than an id, no recipient person, and
    /// notification on sent messages enabled.
    /// </summary>
    private tAct CreateActFromOA(int ticketId, Models.SD.CreateAct act)
    {
        // A blank subject is replaced by the localized empty-subject text in the section's default
        // language, or the database locale when the section has none; the thread language is
        // switched only while reading that resource.
        if (string.IsNullOrWhiteSpace(act.Subject))
        {
            var section = SectionAPI.GetByTicketId(ticketId);
            if (section == null)
                throw new Exception("There was an error during fetch the request section data.");

            var language = CultureInfo.GetCultureInfo(section.DefaultLanguageId ?? Locale.GetDatabaseLocaleId());
            using (LanguageUtil.ChangeThreadLanguageTemporarily(language))
                act.Subject = Localization.EmptySubject;
        }

        // Checked again because act may be the object returned by the add-in rather than the
        // validated request.
        if (act.Kind == null)
            throw new BadRequestException("Missing kindId");

        return ActAPI.Create(ticketId, act.Subject, new HtmlTextModel(GetCreateActContent(act), act.Attachments),
            act.FromPerson, null, (tActKind.ActKind)act.Kind.Value,
            new ActCreateSettings
            {
                ShowToRequester = act.ShowToRequester,
                ActCreated = act.Created?.UtcDateTime,
                ActTo = act.EmailTo,
                ActCc = act.EmailCc,
                Cost = new CostModel
                {
                    TravelDistance = act.TravelKm,
                    TravelTime = act.TravelHours != null
                        ? TimeSpan.FromTicks((long)(act.TravelHours * TimeSpan.TicksPerHour))
                        : null,
                    WorkTime = act.WorkHours != null
                        ? TimeSpan.FromTicks((long)(act.WorkHours * TimeSpan.TicksPerHour))
                        : null
                },
                MessageId = act.ActMessageId,
                IgnoreRights = act.IgnoreRights,
                SendNotifyOnMessageSent = true,
                RemoveServiceMail = false
            });
    }
}
