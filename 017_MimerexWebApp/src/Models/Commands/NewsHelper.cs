/*
 * Holds a news id with hide, translate and popup flags; the full constructor takes hide before
 * showTranslate, unlike the property order.
 */
namespace Mimerex.WebApp.Models.Commands
{
    public class NewsHelper
    {
        public int NewsId { get; set; }
        public bool ShowTranslate { get; set; }
        public bool Hide { get; set; }
        public bool OpenInPopup { get; set; }
        public NewsHelper()
        {
        }

        public NewsHelper(int newsId, bool hide, bool showTranslate, bool openInPopup)
        {
            NewsId = newsId;
            ShowTranslate = showTranslate;
            Hide = hide;
            OpenInPopup = openInPopup;
        }
    }
}
