/*
 * Tab kinds numbered 1 to 3, so value 0 matches none of them.
 */
namespace Mimerex.WebApp.Models.Detail;

public enum TabType
{
    Common = 1,
    Divider,
    Function
}
