namespace Mimerex.API.Common.Model.Translations
{
    /// <summary>
    /// Represents the translated news item
    /// </summary>
    public class NewsTranslationModel
    {
        /// <summary>
        /// Gets and sets the subject of the news item
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// Gets and sets the text of the news item
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets and sets the formatted text of the news item
        /// </summary>
        public string HtmlText { get; set; }

        /// <summary>
        /// Gets or sets the news item's language id
        /// </summary>
        public int LocaleId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether indicates that the news is automatically tranlated 
        /// </summary>
        public bool IsAutomaticallyTranslated { get; set; }
    }
}
