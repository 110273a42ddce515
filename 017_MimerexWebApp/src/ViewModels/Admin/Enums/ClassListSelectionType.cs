/*
 * Class list selection modes numbered 1 to 3, so a default 0 matches none of them.
 */
namespace Mimerex.WebApp.ViewModels.Admin.Enums;

public enum ClassListSelectionType
{
    ClassList = 1,
    ObjectList = 2,
    PropertyDefinitionClasses = 3
}
