/*
 * Holds a selected value and flags for showing the previous-node, next-node, next-parent and inner
 * options.
 */
namespace Mimerex.WebApp.Models.Commands
{
    public class CustomItemColumnValuesHelper
    {
        public int Selected { get; set; }
        public bool ShowPrevNode { get; set; }
        public bool ShowNextNode { get; set; }
        public bool ShowNextParent { get; set; }
        public bool ShowInner { get; set; }
    }
}
