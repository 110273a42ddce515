using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.SD;
/// <summary>
/// Rights, SLA rights and inheritance of a section, handed on to ISectionService.
/// </summary>
public static partial class Section
{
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
