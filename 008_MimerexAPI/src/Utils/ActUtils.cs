using System;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository.Interfaces;

namespace Mimerex.API.Utils;

/// <summary>
/// Builds tAct rows for ActService.
/// </summary>
internal static class ActUtils
{
    /// <summary>
    /// A new, unsaved act from the model. The sender's contact details are copied from FromPerson
    /// as they are now (like the web app's act editing does), the company being the person's
    /// account name when the person has an account. The creator is the current person, or the
    /// system person when there is none. The date defaults to now (UTC).
    /// The model's machine, process id and sender e-mail are not stored on the act here.
    /// </summary>
    public static tAct CreateActFromModel(ActModel model, ICurrentPersonService currentPersonService, IPersonRepository personRepository, IAccountRepository accountRepository)
    {
        ArgumentNullException.ThrowIfNull(model);
        ArgumentNullException.ThrowIfNull(model.Ticket);
        ArgumentNullException.ThrowIfNull(model.FromPerson);

        var now = DateTime.UtcNow;
        var from = model.FromPerson;
        var to = model.ToPerson;

        var company = from.sPersonCompany;
        if (from.liAccountId.HasValue)
        {
            var account = accountRepository.GetById(from.liAccountId.Value);
            if (!string.IsNullOrEmpty(account?.sAccount))
                company = account.sAccount;
        }

        var act = new tAct
        {
            liActHdTicketId = model.Ticket.iHdTicketId,
            liActKindId = (int)model.ActKind,
            sAct = model.Subject,
            ActHtml = model.Text?.HtmlText,
            mActNotice = model.Text?.Plaintext,
            dAct = model.Date ?? now,
            dRecordCreated = now,
            CreatedByPersonId = currentPersonService.Get()?.iPersonId ?? personRepository.GetSystem()?.iPersonId,

            liActFromPersonId = from.iPersonId,
            sActFrom = from.sPerson,
            sActFromEmail = from.sPersonEmail,
            sActFromPhone = from.sPersonPhone,
            sActFromMobile = from.sPersonMobile,
            sActFromOffice = from.sPersonOffice,
            sActFromDepartment = from.sPersonDepartment,
            sActFromWorkPosition = from.sPersonWorkPosition,
            sActFromCompany = company,
            mActFromContact = from.mPersonContact,

            liActToPersonId = to?.iPersonId,
            // For e-mails the To header as given wins over the recipient's name.
            sActTo = !string.IsNullOrEmpty(model.ActTo) ? model.ActTo : to?.sPerson,
            sActToEmail = to?.sPersonEmail,
            sActCc = model.ActCc,

            sActMessageId = model.MessageId,
            sActAutoSubmitted = model.ActAutoSubmitted,
            ActSpamLevel = model.ActSpamLevel,
            ActSpamStatus = model.ActSpamStatus,
            ActOperationId = (int?)model.ActOperation,
            ActMarkId = model.ActMarkId ?? 0,
            bWaitingForUser = model.WaitingForUser ?? false,
            UserRead = model.UserRead ?? false,

            nActWorkHours = model.Cost?.WorkTime?.TotalHours,
            nActTravelHours = model.Cost?.TravelTime?.TotalHours,
            nActTravelKm = model.Cost?.TravelDistance,
            bNoCharge = model.Cost?.DontCharge ?? false,
        };

        return act;
    }
}
