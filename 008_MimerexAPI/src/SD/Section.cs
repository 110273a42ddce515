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

    // Copying a section and reading one asynchronously, handed on to ISectionService.
    /// <summary>
    /// Copies the section (with its subtree when asked) under the destination section, or to the
    /// top when none is given.
    /// </summary>
    public static void Copy(int sourceSectionId, int? destinationSectionId, bool copyWithSubtree, int authorId)
    {
        ActionInvoker<ISectionService>.InvokeAction(service => service.Copy(sourceSectionId, destinationSectionId, copyWithSubtree, authorId));
    }

    public static Task<tHdSection> GetByIdAsync(int sectionId, CancellationToken cancellationToken = default)
    {
        return ActionInvoker<ISectionService>.InvokeActionAsync(service => service.GetByIdAsync(sectionId, cancellationToken));
    }

    // Rights, SLA rights and inheritance of a section, handed on to ISectionService.
    public static void AddRight(tHdSectionRights model, int authorId)
    {
        ActionInvoker<ISectionService>.InvokeAction(service => service.AddRight(model, authorId));
    }

    public static void AddRights(tHdSectionRights model, IEnumerable<int> sectionIds, int authorId)
    {
        ActionInvoker<ISectionService>.InvokeAction(service => service.AddRights(model, sectionIds, authorId));
    }

    public static void AddRights(tHdSectionRights model, IEnumerable<int> rolesIds, IEnumerable<int> personsIds, int authorId)
    {
        ActionInvoker<ISectionService>.InvokeAction(service => service.AddRights(model, rolesIds, personsIds, authorId));
    }

    public static void UpdateRight(tHdSectionRights model, int authorId)
    {
        ActionInvoker<ISectionService>.InvokeAction(service => service.UpdateRight(model, authorId));
    }

    public static void DeleteRight(int rightId, int authorId)
    {
        ActionInvoker<ISectionService>.InvokeAction(service => service.DeleteRight(rightId, authorId));
    }

    public static void DeleteRights(int[] rightIds, int authorId)
    {
        ActionInvoker<ISectionService>.InvokeAction(service => service.DeleteRights(rightIds, authorId));
    }

    public static void DeleteAllRights(int[] sectionsId, int authorId)
    {
        ActionInvoker<ISectionService>.InvokeAction(service => service.DeleteAllRights(sectionsId, authorId));
    }

    public static void ReplaceRights(int sourceSectionId, int[] destinationSectionIds, int authorId)
    {
        ActionInvoker<ISectionService>.InvokeAction(service => service.ReplaceRights(sourceSectionId, destinationSectionIds, authorId));
    }

    public static void AddSlaRight(tSlaRights model, int authorId)
    {
        ActionInvoker<ISectionService>.InvokeAction(service => service.AddSlaRight(model, authorId));
    }

    public static void AddSlaRights(tSlaRights model, IEnumerable<int> roles, IEnumerable<int> persons, int authorId)
    {
        ActionInvoker<ISectionService>.InvokeAction(service => service.AddSlaRights(model, roles, persons, authorId));
    }

    public static void UpdateSlaRight(tSlaRights model, int authorId)
    {
        ActionInvoker<ISectionService>.InvokeAction(service => service.UpdateSlaRight(model, authorId));
    }

    public static void DeleteSlaRights(int[] slaRightIds, int authorId)
    {
        ActionInvoker<ISectionService>.InvokeAction(service => service.DeleteSlaRights(slaRightIds, authorId));
    }

    public static void DeleteAllSlaRights(int[] sectionsId, int authorId)
    {
        ActionInvoker<ISectionService>.InvokeAction(service => service.DeleteAllSlaRights(sectionsId, authorId));
    }

    public static void ReplaceSlaRights(int sourceSectionId, int[] destinationSectionIds, int authorId)
    {
        ActionInvoker<ISectionService>.InvokeAction(service => service.ReplaceSlaRights(sourceSectionId, destinationSectionIds, authorId));
    }

    /// <summary>
    /// Turns inheritance on: the section takes the rights of its parent (or of its target
    /// section), and its children and synchronized sections follow.
    /// </summary>
    public static void EnableInheritance(int sectionId, bool auditLogChanges)
    {
        ActionInvoker<ISectionService>.InvokeAction(service => service.UpdateInheritance(sectionId, auditLogChanges));
    }

    public static void DisableInheritance(int sectionId, bool auditLogChanges)
    {
        ActionInvoker<ISectionService>.InvokeAction(service => service.DisableInheritance(sectionId, auditLogChanges));
    }

    public static int GetOnlySolverId(int ticketId, int sectionId)
    {
        return ActionInvoker<ISectionService>.InvokeAction(service => service.GetOnlySolverId(ticketId, sectionId));
    }
}
