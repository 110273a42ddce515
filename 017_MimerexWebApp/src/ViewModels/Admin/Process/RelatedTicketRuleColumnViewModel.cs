/*
 * One column a related-ticket rule may copy; ToString returns Title, so text rendering shows the
 * title.
 */
namespace Mimerex.WebApp.ViewModels.Admin.Process;

public class RelatedTicketRuleColumnViewModel
{
    public int ColumnId { get; set; }
    public string ColumnName { get; set; }
    public string Title { get; set; }
    public bool ToCopy { get; set; }

    public override string ToString() => Title;
}
