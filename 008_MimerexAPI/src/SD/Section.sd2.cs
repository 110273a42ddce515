using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.SD;
/// <summary>
/// Copying a section and reading one asynchronously, handed on to ISectionService.
/// </summary>
public static partial class Section
{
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
}
