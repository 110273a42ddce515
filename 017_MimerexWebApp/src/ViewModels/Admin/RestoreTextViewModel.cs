/*
 * Pairs a string Id with its DefaultText and has no behavior.
 */
namespace Mimerex.WebApp.ViewModels.Admin
{
    public class RestoreTextViewModel
    {
        public string Id { get; set; }
        public string DefaultText { get; set; }
    }
}
