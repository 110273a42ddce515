/*
 * Holds a knowledge id with translate and popup flags; the parameterless constructor leaves them
 * at 0 and false for setter-based filling.
 */
namespace Mimerex.WebApp.Models.Commands
{
    public class KnowledgeHelper
    {
        public int KnowledgeId { get; set; }
        public bool ShowTranslate { get; set; }
        public bool OpenInPopup { get; set; }
        public KnowledgeHelper() { }

        public KnowledgeHelper(int knowledgeId, bool showTranslate, bool openInPopup)
        {
            KnowledgeId = knowledgeId;
            ShowTranslate = showTranslate;
            OpenInPopup = openInPopup;
        }
    }
}
