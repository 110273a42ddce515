/*
 * Static entry points for ticket acts: each method hands its arguments to an IActService through
 * ActionInvoker and returns the service's result unchanged, so callers never resolve the service
 * themselves.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.SD;
public static class Act
{
    /// <summary>
    /// Identifies the sender and recipient by id, and the recipient id is nullable; the next
    /// overload takes person entities instead.
    /// </summary>
    public static tAct Create(int ticketId, string subject, Common.Model.HtmlTextModel message, int fromPersonId, int? toPersonId, tActKind.ActKind actKind, ActCreateSettings settings)
    {
        return ActionInvoker<IActService>.InvokeAction(Service => Service.Create(ticketId, subject, message, fromPersonId, toPersonId, actKind, settings));
    }
    public static tAct Create(int ticketId, string subject, Common.Model.HtmlTextModel message, tPerson fromPerson, tPerson toPerson, tActKind.ActKind actKind, ActCreateSettings settings)
    {
        return ActionInvoker<IActService>.InvokeAction(Service => Service.Create(ticketId, subject, message, fromPerson, toPerson, actKind, settings));
    }

    public static void CreateAboutNewBoundTicket(int ticketId, string ticketMark)
    {
        ActionInvoker<IActService>.InvokeAction(Service => Service.CreateActAboutNewBoundTicket(ticketId, ticketMark));
    }

    /// <summary>
    /// The service receives the person id first and the act id second, the reverse of this method's
    /// own parameter order.
    /// </summary>
    public static bool CanRead(int actId, int personId)
    {
        return ActionInvoker<IActService>.InvokeAction(Service => Service.CanRead(personId, actId));
    }
}
