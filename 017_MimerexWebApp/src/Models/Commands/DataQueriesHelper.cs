/*
 * Holds query selection state; ShowNew defaults to true, unlike the other flags.
 */
namespace Mimerex.WebApp.Models.Commands
{
    public class DataQueriesHelper
    {
        public int? QueryId { get; set; }
        public bool Enabled { get; set; }
        public int SelectedCount { get; set; }
        public bool ShowNew { get; set; } = true;
    }
}
