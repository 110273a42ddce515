/*
 * Implemented by types that supply their own context menu items.
 */
namespace Mimerex.WebApp.Models.Commands;

public interface IContextMenuOptionProvider
{
    IEnumerable<ContextMenuOptionItem> GetContextMenuItems();
}
