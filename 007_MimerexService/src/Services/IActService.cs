/*
 * Creates acts on tickets: a general act with subject, HTML message, sender, recipient, kind and
 * settings, or one about a newly bound ticket.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;

namespace Mimerex.Service.Services;
public interface IActService
{
    tAct Create(int ticketId, string subject, HtmlTextModel message, tPerson fromPerson, tPerson toPerson, tActKind.ActKind actKind, ActCreateSettings settings);
    void CreateActAboutNewBoundTicket(int ticketId, string ticketMark);
}
