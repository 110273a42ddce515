/*
 * A plain data holder for query suggestions: query text, type, delimiter and two display flags.
 */
namespace Mimerex.WebApp.Models
{
    public class SuggestQueryModel
    {
        public string Query { get; set; }
        public string Type { get; set; }
        public string Delimiter { get; set; }
        public bool ShowTable { get; set; }
        public bool IsEdit { get; set; }
        public SuggestQueryModel() { }
    }
}
