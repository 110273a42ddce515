using Mimerex.API.Utils;
using Mimerex.API.AI.Service;

namespace Mimerex.API.AI
{
    // Introduces the TextAnalytics static class for handling text analytics operations such as key phrase extraction.
    public static class TextAnalytics
    {
        /// <summary>
        /// Falls back to the input text when extraction fails or finds nothing, because the service
        /// method catches every exception.
        /// </summary>
        public static string ExtractKeyPhrasesString(string text)
        {
            // Define an anonymous function that utilizes ActionInvoker to call the ExtractKeyPhrasesString method on an instance of ITextAnalyticsService.
            Func<ITextAnalyticsService, string> action = (ITextAnalyticsService Service) =>
            {
                return Service.ExtractKeyPhrasesString(text); // Call ExtractKeyPhrasesString method from the service with the provided text.
            };
            // Invoke the anonymous function using ActionInvoker, which supplies the ITextAnalyticsService instance.
            return ActionInvoker<ITextAnalyticsService>.InvokeAction(action);
        }

        /// <summary>
        /// Unlike the string variant, errors propagate here: missing activation, disabled service,
        /// missing client or reaching the daily limit all throw.
        /// </summary>
        public static IEnumerable<string> ExtractKeyPhrases(string text)
        {
            // Define an anonymous function that takes an instance of ITextAnalyticsService and calls its ExtractKeyPhrases method, passing in the text parameter.
            Func<ITextAnalyticsService, IEnumerable<string>> action = (ITextAnalyticsService Service) =>
            {
                return Service.ExtractKeyPhrases(text); // Invoke the ExtractKeyPhrases method on the service with the given text.
            };
            // Use ActionInvoker to execute the anonymous function, which will call the ExtractKeyPhrases method on the service with the specified text.
            return ActionInvoker<ITextAnalyticsService>.InvokeAction(action);
        }
    }
}
