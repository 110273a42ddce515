/*
 * Links an issue description to an object id, with an optional person id.
 */
namespace Mimerex.API.AM.Model.SwLibrary
{
    public class SwScanIssue
    {
        public int ObjectId { get; set; }

        public string? IssueDescription { get; set; }

        public int? FromPersonId { get; set; }
    }
}
