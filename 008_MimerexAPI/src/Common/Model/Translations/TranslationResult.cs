/*
 * Pairs the language detected in a source text with the translations produced for it.
 */
using System.Collections.Generic;

namespace Mimerex.API.Common.Model.Translations
{
    public class TranslationResult
    {
        public DetectedLanguage DetectedLanguage { get; set; }
        public List<Translation> Translations { get; set; }
    }
}
