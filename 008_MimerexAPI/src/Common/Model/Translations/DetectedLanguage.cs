/*
 * A detected language with a double score; TranslationResult carries one.
 */
namespace Mimerex.API.Common.Model.Translations
{
    public class DetectedLanguage
    {
        public string Language { get; set; }

        public double Score { get; set; }
    }
}
