/*
 * Builds the data for a default page from an optional sender email. When an email is given, it
 * looks up the matching person id, which stays 0 if no person is found, and loads that sender's
 * communication tickets with a count of 5. It then loads the current user's last displayed tickets
 * with a count of 5, passing in the sender's list only when that list has items, and sets flags
 * that tell the view which list to show.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Rebex.Mime.Headers;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Models;

public class DefaultPageModel
{
    public List<TicketsTileModel> SendersCommunication { get; protected set; }
    public List<TicketsTileModel> LastDisplayedTickets { get; protected set; }

    public bool ShowSendersCommunication { get; protected set; }
    public bool ShowLastDisplayedTickets { get; protected set; }

    public MailAddress SharedEmail { get; protected set; }
    public int PersonId { get; protected set; }

    public DefaultPageModel(string senderEmail)
    {
        SharedEmail = null;
        PersonId = 0;
        if (senderEmail != null)
        {
            SharedEmail = senderEmail;            
        }

        ShowSendersCommunication = false;
        if (SharedEmail != null)
        {
            var person = tPerson.GetUnique(SharedEmail.Address);
            if (person != null)
            {
                PersonId = person.iPersonId;
            }
            else
            {
                PersonId = 0;
            }
            SendersCommunication = tHdTicket.GetSendersCommunicationTickets(PersonId, SharedEmail.Address, null, 5);
            ShowSendersCommunication = true;
        }

        // The && short-circuits. Without an email, SendersCommunication stays null, and Any() is
        // reached only after ShowSendersCommunication has been set to true.
        LastDisplayedTickets = tHdTicket.GetLastDisplayedTickets(PersonPrincipal.CurrentPersonId,
            ShowSendersCommunication && SendersCommunication.Any() ? SendersCommunication : null, 5);
        ShowLastDisplayedTickets = LastDisplayedTickets.Any();
    }
}
