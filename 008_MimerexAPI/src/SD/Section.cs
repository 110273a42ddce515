using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.SD;
/// <summary>
/// Static entry points for sections (services); each call resolves ISectionService through
/// ActionInvoker and returns its result.
/// </summary>
public static partial class Section
{
    public static tHdSection GetById(int sectionId)
    {
        return ActionInvoker<ISectionService>.InvokeAction(service => service.GetById(sectionId));
    }

    public static tHdSection GetByTicketId(int ticketId)
    {
        return ActionInvoker<ISectionService>.InvokeAction(service => service.GetByTicketId(ticketId));
    }

    public static bool IsInheritanceEnabled(int sectionId)
    {
        return ActionInvoker<ISectionService>.InvokeAction(service => service.IsInheritanceEnabled(sectionId));
    }

    public static void RecalculateInheritance(int sectionId, bool auditLogChanges = false)
    {
        ActionInvoker<ISectionService>.InvokeAction(service => service.RecalculateInheritance(sectionId, auditLogChanges));
    }

    public static int Create(tHdSection model)
    {
        return ActionInvoker<ISectionService>.InvokeAction(service => service.Create(model));
    }

    /// <summary>
    /// Moves the section under another parent; with none given it goes to the top.
    /// </summary>
    public static void Move(int sectionId, int? newParentSectionId = null)
    {
        ActionInvoker<ISectionService>.InvokeAction(service => service.Move(sectionId, newParentSectionId));
    }

    /// <summary>
    /// Asks for the solver and requester counts to be recounted in the background.
    /// </summary>
    public static void RecountSolversAndRequesters()
    {
        ActionInvoker<ISectionService>.InvokeAction(service => service.RecountSolversAndRequesters());
    }
}
