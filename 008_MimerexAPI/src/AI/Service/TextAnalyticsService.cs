using Mimerex.API.Common;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Repository;
using Mimerex.API.Utils;
using Azure;
using Azure.AI.TextAnalytics;
using Mimerex.ActivationKey;
using Mimerex.Global;
using ExternalServices = Mimerex.API.Common.Model.ExternalServices;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.AI.Service.Interfaces;

namespace Mimerex.API.AI.Service
{
    // Implements the TextAnalyticsService for handling text analytics operations such as key phrase extraction.
    internal class TextAnalyticsService : ServiceBase, ITextAnalyticsService
    {
        // Private fields for storing service and repository dependencies.
        private readonly IActivationKeyService activationKeyService;
        private readonly TextAnalyticsClient textAnalyticsClient;
        private readonly IExternalServiceService externalServiceService;
        private readonly ITenantLogService tenantLogService;
        private readonly IPropertyRepository propertyRepository;

        // Constructor that initializes the service with necessary dependencies.
        public TextAnalyticsService(IActivationKeyService activationKeyService, IExternalServiceService externalServiceService, ITenantLogService tenantLogService, IPropertyRepository propertyRepository)
        {
            this.activationKeyService = activationKeyService;
            this.propertyRepository = propertyRepository;
            // Initialize the text analytics client if key and endpoint URL are properly configured.
            if (!string.IsNullOrEmpty(propertyRepository.ConversationalLanguageUnderstanding_Key.Value) && Uri.IsWellFormedUriString(propertyRepository.ConversationalLanguageUnderstanding_EndpointUrl.Value, UriKind.Absolute))
            {
                // Left null when the key is empty or the endpoint is not an absolute URI, so
                // construction never fails. The missing client is reported only when a call needs
                // it.
                textAnalyticsClient = new(
                    new Uri(propertyRepository.ConversationalLanguageUnderstanding_EndpointUrl.Value),
                    new AzureKeyCredential(propertyRepository.ConversationalLanguageUnderstanding_Key.Value));
            }
            this.externalServiceService = externalServiceService;
            this.tenantLogService = tenantLogService;
        }

        // Extracts key phrases from the input text and returns them as a single concatenated string.
        public string ExtractKeyPhrasesString(string text)
        {
            // Starts as the input, so an exception or an empty phrase list both return the
            // original text.
            string result = text;
            try
            {
                IEnumerable<string> keyPhrases = ExtractKeyPhrases(text);
                // Phrases are joined with single spaces, e.g. ["printer", "paper jam"] gives
                // "printer paper jam".
                result = keyPhrases.Any() ? string.Join(" ", keyPhrases) : result;
            }
            catch
            {
                // Ignore exceptions for this method.
            }
            return result;
        }

        // Extracts key phrases from the input text using the Azure text analytics service.
        public IEnumerable<string> ExtractKeyPhrases(string text)
        {
            // Logged before any check, so refused calls are traced too.
            Log.Info("Extracting key phrases from text: {text}", text);
            // Check if the service is enabled.
            if (IsEnabled() == false)
                return null;

            // Return a list with the original text if it is empty or contains only one word.
            if (string.IsNullOrEmpty(text) || text.Trim().Split(" ".ToArray(), StringSplitOptions.RemoveEmptyEntries).Length == 1)
                return new List<string> { text };

            // Throw an exception if the text analytics client is not initialized.
            if (textAnalyticsClient == null)
            {
                tenantLogService.GetDiagnosticsLogger().Error("Text analytics service is not set up correctly.");
                // Checked after the one-word shortcut, so empty or one-word text is still returned
                // without a configured client.
                throw new Exception("Text analytics service is not set up correctly.");
            }

            // Check the daily query limit and throw an exception if exceeded.
            if (propertyRepository.ConversationalLanguageUnderstanding_MaxQueriesPerDay.Value != 0 && propertyRepository.ConversationalLanguageUnderstanding_MaxQueriesPerDay.Value <= externalServiceService.GetTodayValue(ExternalServices.ExternalServiceType.ConversationalLanguageUnderstanding, "Queries"))
            {
                // A limit of 0 means unlimited. Otherwise calls throw once today's "Queries" count
                // reaches it, e.g. a limit of 100 with a count of 100. This runs before the cache
                // lookup, so cached texts are refused too.
                tenantLogService.GetDiagnosticsLogger().Error("Maximum number of queries per day reached.");
                throw new Exception("Maximum number of queries per day reached.");
            }

            // Trimmed before building the cache key, so " vpn reset " and "vpn reset" share one
            // entry.
            text = text.Trim();
            return CacheUtil.GetOrCreateCachedItem("ExtractKeyPhrases_" + text, () =>
            {
                // Detect the language of the input text.
                DetectedLanguage detectedLanguage = textAnalyticsClient.DetectLanguage(text).Value;

                // Extract key phrases from the detected language text.
                Response<KeyPhraseCollection> extractKeyPhrasesResult = textAnalyticsClient.ExtractKeyPhrases(text, language: detectedLanguage.Iso6391Name);
                // Counted once per uncached call, although up to three service requests are made.
                externalServiceService.UpdateTodayValue(ExternalServices.ExternalServiceType.ConversationalLanguageUnderstanding, "Queries", "ExtractKeyPhrases", null, 1);
                List<string> keyPhrases = new();

                // Attempt to add key phrases to the result list.
                if (extractKeyPhrasesResult.Value != null)
                {
                    keyPhrases.AddRange(extractKeyPhrasesResult.Value.Select(k => k));
                }

                // If no key phrases are found, attempt to recognize entities in the text.
                if (!extractKeyPhrasesResult.Value.Any())
                {
                    // Entity recognition is the fallback when no key phrases come back. It reuses
                    // the detected language.
                    Response<CategorizedEntityCollection> entitiesResult = textAnalyticsClient.RecognizeEntities(text, detectedLanguage.Iso6391Name);
                    keyPhrases.AddRange(entitiesResult.Value.Select(e => e.Text));
                }
                return keyPhrases;
            }, 5);
        }

        private class Statistics
        {
            public DateOnly Date { get; set; }
            public int Count { get; set; }
        }


        // This method checks if the module is enabled and if the text analytics service is configured to be in use. It throws exceptions if not.
        private bool IsEnabled()
        {
            // Activation is checked first, so an unlicensed module raises ActivationKeyException
            // rather than the generic error.
            CheckModuleActivated();
            if (!propertyRepository.ConversationalLanguageUnderstanding_Enabled.Value)
            {
                tenantLogService.GetDiagnosticsLogger().Error("Text analytics service is not enabled.");
                throw new Exception("Text analytics service is not enabled.");
            }
            return true;
        }

        private void CheckModuleActivated()
        {
            // Check if the IntelligenceAI module is activated and throw an exception if not.
            if (!activationKeyService.IsModuleActivated(ModuleInfo.ModuleId.IntelligenceAI))
            {
                throw new ActivationKeyException(nameof(ModuleInfo.ModuleId.IntelligenceAI) + " module is not activated.");
            }
        }
    }
}
