/*
 * One translated text and the language code it was translated to.
 */
namespace Mimerex.API.Common.Model.Translations
{
    public class Translation
    {
        public string Text { get; set; }
        public string To { get; set; }
    }
}
