/*
 * Holds only a filter string used for automatic assignment.
 */
namespace Mimerex.WebApp.ViewModels
{
    public class AutomaticAssignmentModel
    {
        public string Filter { get; set; }
    }
}
