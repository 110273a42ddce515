/*
 * Pairs a locale's numeric id with its display name.
 */
namespace Mimerex.WebApp.ViewModels.Common
{
    public class LocaleItemViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; }

        public LocaleItemViewModel() { }
    }
}
