/*
 * Form data for reporting a software scan issue: the object's id and a description.
 */
namespace Mimerex.WebApp.ViewModels.AM;

public class ReportSwScanIssueViewModel
{
    public int ObjectId { get; set; }

    public string IssueDescription { get; set; }

    public ReportSwScanIssueViewModel()
    {
    }
}
