/*
 * Empty product view model class with no members yet.
 */
namespace Mimerex.WebApp.ViewModels.AM
{
    public class ProductViewModel
    {
    }
}
