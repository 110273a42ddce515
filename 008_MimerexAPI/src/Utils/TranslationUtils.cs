using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.API.Utils
{
    public class TranslationUtils
    {
        /// <summary>
        /// Given a phrase (which is essentially a string with a maximum of 1000 characters, due to an API limitation),
        /// it is then split, respecting the word limit, into a list of strings of max length maxLength
        /// </summary>
        /// <returns>The phrase being split into multiple strings by space</returns>
        /// <param name="phrase">Phrase to be translated</param>
        /// <param name="maxLenght">Maximum lenght.</param>
        public static List<string> SplitPhraseByWords(string phrase, int maxLenght)
        {
            List<string>? phrasesToTranslate = new List<string>();
            int translatedPhraseLength = 0;
            while (translatedPhraseLength < phrase.Length)
            {
                // maxLenght must be at least 1.
                string phraseToTranslate = phrase.Substring(translatedPhraseLength, Math.Min(maxLenght, phrase.Length - translatedPhraseLength));
                int spaceIndex = phraseToTranslate.LastIndexOf(' ');
                // Only a full-length chunk is cut back to its last space, and the space then
                // starts the next chunk. For example, "aaa bbb" with max 5 gives "aaa" and " bbb".
                // A space at index 0 is ignored, so such a chunk stays full length.
                if (spaceIndex > 0 && phraseToTranslate.Length == maxLenght)
                {
                    phraseToTranslate = phraseToTranslate.Substring(0, spaceIndex);
                }
                phrasesToTranslate.Add(phraseToTranslate);
                translatedPhraseLength += phraseToTranslate.Length;
            }

            return phrasesToTranslate;
        }
    }
}
