/*
 * Sequence types with explicit values; None is 0 and so the default.
 */
namespace Mimerex.WebApp.ViewModels.Admin.Enums;

public enum SeqTypes
{
    None = 0,
    System = 1,
    Property = 2,
    Protocol = 3
}
