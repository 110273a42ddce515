using Mimerex.API.Common.Service;

namespace Mimerex.API.AI.Service
{
    // Interface that defines the contract for a service handling text analytics operations such as key phrase extraction.
    internal interface ITextAnalyticsService
    {
        // Extracts key phrases from the input text and returns them as a single concatenated string.
        string ExtractKeyPhrasesString(string text);

        // Extracts key phrases from the input text and returns them as an enumerable collection of strings.
        IEnumerable<string> ExtractKeyPhrases(string text);
    }
}
