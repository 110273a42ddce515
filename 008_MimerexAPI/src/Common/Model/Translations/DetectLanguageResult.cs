/*
 * A detected language code and its confidence score as a float.
 */
namespace Mimerex.API.Common.Model.Translations
{
    public class DetectLanguageResult
    {
        public string Language { get; set; }
        public float Score { get; set; }
    }
}
