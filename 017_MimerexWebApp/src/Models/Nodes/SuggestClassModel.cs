/*
 * Adds to SuggestQueryModel a text label and a hide flag for an all-classes entry.
 */
namespace Mimerex.WebApp.Models.Nodes
{
	public class SuggestClassModel : SuggestQueryModel
	{
		public string AllClassesLabel { get; set; }
		public bool HideAllClasses { get; set; }
	}
}
