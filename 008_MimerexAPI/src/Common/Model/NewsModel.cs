/*
 * Holds a news item's subject, its plain and HTML text, and an optional LocaleId.
 */
namespace Mimerex.API.Common.Model
{
    public class NewsModel
    {
        public int NewsId { get; set; }

        public string Subject { get; set; }

        public string Text { get; set; }

        public string HtmlText { get; set; }

        public int? LocaleId { get; set; }
    }
}
