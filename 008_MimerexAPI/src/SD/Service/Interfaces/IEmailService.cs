/*
 * Declares ticket email handling: sending a message as an act, parsing and validating address
 * strings, subject normalization and auto-reply detection, and mapping person ids to recipients.
 * Parsing results come back as tuples of EmailModel lists with counts.
 */
using System.Collections.Generic;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;

namespace Mimerex.API.SD.Service.Interfaces
{
    public interface IEmailService
    {
        tAct Send(int ticketId, string subject, int fromPersonId, HtmlTextModel message, SendMessageSettingsModel settings);
        bool Validate(string addresses, bool multi);
        (List<EmailModel> emails, int totalCount, int serviceMailCount) ParseMulti(string addresses, bool distinct = true, bool removeServiceMail = true);
        (List<EmailModel> emails, bool valid, int serviceMailCount) ParseMultiAndValidate(string addresses, bool removeServiceMail = true);
        (List<EmailModel> emails, int removeCount) RemoveSectionEmails(List<EmailModel> mailRecipients);
        string RemoveLeadingRefw(string subject);
        bool IsAutoReplySubject(string subject);
        bool IsAutoReplyHeader(string value);
        bool IsOutlookReactionEmail(string body);
        IEnumerable<tPerson> GetMailNotificationRecipientList(IEnumerable<int> recipients);
        /// <summary>
        /// prefix defaults to an empty string and maxSubjectLength to 0.
        /// </summary>
        string GetSubject(string subject, string ticketTag, string prefix = "", int maxSubjectLength = 0);
        string GetNormalizedSubject(string subject);
    }
}
