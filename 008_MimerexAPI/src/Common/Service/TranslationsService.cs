/*
 * Translates lists of text and detects the language of a text through the Azure Translator REST
 * API, while enforcing a per-request character limit and a daily character quota. Each public
 * entry point first checks that the module is activated and the feature is enabled. It then
 * compares the request length against the quota counter kept by the external service service under
 * "TextLength". Only after a translation or detection succeeds is that counter raised by the
 * characters sent. Translation and detection build their HTTP requests the same way. Both pass
 * failed responses to ProcessInvalidStatusCode, which turns service error codes into specific
 * exceptions.
 */
using Mimerex.API.Common.Exceptions;
using Mimerex.API.Common.Model.ExternalServices;
using Mimerex.API.Common.Model.Translations;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;
using Newtonsoft.Json;
using System.Globalization;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using TranslationInfo = Mimerex.API.Common.Model.Translations.TranslationResult;

namespace Mimerex.API.Common.Service
{
    /// <summary>
    /// css-translation-service
    /// </summary>
	internal class TranslationsService : ServiceBase, ITranslationsService
    {
        #region Constructors

        /// <summary>
        /// Receives every collaborator by injection and keeps no other state, so each call reads
        /// the key, region, quota and enabled flag afresh from the property repository.
        /// </summary>
        public TranslationsService(IActivationKeyService activationKeyService, 
            ILocalizationService localizationService, 
            IPropertyRepository propertyRepository,
            IHttpClientFactory httpClientFactory,
            IExternalServiceService externalServiceService,
            ITenantLogService tenantLogService)
        {
            this.activationKeyService = activationKeyService;
            this.localizationService = localizationService;
            this.propertyRepository = propertyRepository;
            this.httpClientFactory = httpClientFactory;
            this.externalServiceService = externalServiceService;
            this.tenantLogService = tenantLogService;
        }
        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Translate text List to desired language
        /// </summary>
        /// <param name="phrases">Text to translate</param>
        /// <param name="toLanguage">Destination language</param>
        /// <returns>List of translated texts</returns>
        public List<string> Translate(List<string> phrases, string toLanguage)
        {
            // A null list is logged as count 0, so this trace line does not throw before the
            // checks below.
            Log.Trace("{PhrasesCount} {ToLanguage}", phrases?.Count ?? 0, toLanguage);
            // With the module not activated, IsTranslationAllowed throws itself. With the module
            // activated but the feature disabled, it returns false and this method throws.
            if (!IsTranslationAllowed())
            {
                throw new Exception("AutomaticContentTranslation not enabled");
            }

            // Rejects the whole batch up front when the summed length exceeds one request's limit,
            // since the synchronous path cannot split a batch. Null phrases count as zero
            // characters.
            if (PhrasesTotalLenght(phrases) > MaxCharsPerRequest)
            {
                throw new TranslationRequestLenghtExceeded($"Phrase is too long, max length is {MaxCharsPerRequest} characters.");
            }

            return TranslatePhrases(phrases, toLanguage);
        }

        /// <summary>
        /// Translate text List to desired language
        /// </summary>
        /// <param name="phrases">Text to translate</param>
        /// <param name="toLanguage">Destination language</param>
        /// <returns>List of translated texts</returns>
        public async Task<List<string>> TranslateAsync(List<string> phrases, string toLanguage)
        {
            // Unlike Translate, this path has no up-front length check, because
            // TranslatePhrasesAsync splits batches that are too large.
            Log.Trace("{PhrasesCount}", phrases?.Count ?? 0);
            if (!IsTranslationAllowed())
            {
                throw new Exception("AutomaticContentTranslation not enabled");
            }

            return await TranslatePhrasesAsync(phrases, toLanguage);
        }

        /// <summary>
        /// Check if Automatic Content Translation is allowed to use 
        /// </summary>
        /// <param name="skipException">When true method don't return exception</param>
        /// <returns>Return true when Automatic Conntent Translation is allowed</returns>
        public bool IsTranslationAllowed(bool skipException = false)
        {
            // The module check comes before the enabled flag, so a non-activated module throws, or
            // returns false when skipException is true, whatever the property says.
            if (!activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.AutomaticContentTranslation))
            {
                if (skipException)
                    return false;
                else
                    throw new Exception("AutomaticContentTranslation module is not activated.");
            }
            // Reached only with the module activated, so false here means the feature is switched
            // off in the properties.
            return propertyRepository.AutomaticContentTranslation_Enabled.Value;
        }

        /// <summary>
        /// Count sum of all phrases lenght
        /// </summary>
        /// <param name="phrases">List of phrases</param>
        /// <returns>Sum of all phrases lenght</returns>
        private int PhrasesTotalLenght(List<string> phrases)
        {
            // Null entries add 0, so the total equals the length of the list after nulls are
            // replaced with empty strings.
            return phrases.Sum(p => p?.Length ?? 0);
        }

        /// <summary>
        /// Translate phrases to desired language
        /// </summary>
        /// <param name="phrases">List of phrases</param>
        /// <param name="toLanguage">Destination language</param>
        /// <returns>List of translations</returns>
        private List<string> TranslatePhrases(List<string> phrases, string toLanguage)
        {
            List<string> result = new();
            // Nulls become empty strings, so the request body and the character count treat them
            // the same way and each input keeps its position in the result.
            List<string> normalizedPhrases = phrases.Select(p => p ?? string.Empty).ToList();

            int maxCharsPerDay = propertyRepository.AutomaticContentTranslation_MaxCharsPerDay.Value;
            int phrasesLenght = PhrasesTotalLenght(normalizedPhrases);

            // The quota check adds this request to today's recorded usage, e.g. 90,000 already
            // used + 12,000 requested = 102,000 > 100,000 daily limit, so the request is refused
            // before any call is made.
            int phrasesCountInQuota = externalServiceService.GetTodayValue(ExternalServiceType.AutomaticContentTranslation, "TextLength");
            if (phrasesCountInQuota + phrasesLenght > maxCharsPerDay)
            {
                throw new TranslationsQuotaExceededException("Your daily translation quota would be exceeded.");
            }

            // Translate has already rejected totals above the limit, so this branch normally runs.
            // The counter is raised only after AzureTranslate returns, so a failed call uses no
            // quota.
            if (phrasesLenght <= MaxCharsPerRequest)
            {
                result.AddRange(AzureTranslate(normalizedPhrases, toLanguage));
                externalServiceService.UpdateTodayValue(ExternalServiceType.AutomaticContentTranslation, "TextLength", "Translate", null, phrasesLenght);
            }
            else
            {
                throw new TranslationRequestLenghtExceeded($"Phrase is too long, max length is {MaxCharsPerRequest} characters.");
            }
            return result;
        }

        /// <summary>
        /// Translate phrases to desired language
        /// </summary>
        /// <param name="phrases">List of phrases</param>
        /// <param name="toLanguage">Destination language</param>
        /// <returns>List of translations</returns>
        private async Task<List<string>> TranslatePhrasesAsync(List<string> phrases, string toLanguage)
        {
            List<string> result = new();
            // Nulls become empty strings so they keep their positions and count as zero
            // characters.
            List<string> normalizedPhrases = phrases.Select(p => p ?? string.Empty).ToList();

            int phrasesLenght = PhrasesTotalLenght(normalizedPhrases);

            // Checks the whole batch against the daily quota once, even when the batch is later
            // translated phrase by phrase.
            CheckTranslationQuota(phrasesLenght);

            // A batch within the per-request limit goes out in a single call and is charged as a
            // whole after it succeeds.
            if (phrasesLenght <= MaxCharsPerRequest)
            {
                result.AddRange(AzureTranslate(normalizedPhrases, toLanguage));
                externalServiceService.UpdateTodayValue(ExternalServiceType.AutomaticContentTranslation, "TextLength", "Translate", null, phrasesLenght);
            }
            else
            {
                // Over the limit, each phrase is translated and charged separately, e.g. three
                // 10,000-character phrases (30,000 total) become three calls of 10,000 each. If a
                // later phrase throws, the earlier phrases stay charged.
                foreach (string phrase in normalizedPhrases)
                {
                    result.Add(await TranslateSmallerPartAsync(phrase, toLanguage));
                    externalServiceService.UpdateTodayValue(ExternalServiceType.AutomaticContentTranslation, "TextLength", "Translate", null, phrase.Length);
                }
            }
            return result;
        }

        /// <summary>
        /// Shared quota check for the async path. It logs to the tenant diagnostics log before
        /// throwing, so the refusal can be seen per tenant.
        /// </summary>
        private void CheckTranslationQuota(int phrasesLenght)
        {
            int maxCharsPerDay = propertyRepository.AutomaticContentTranslation_MaxCharsPerDay.Value;

            int phrasesCountInQuota = externalServiceService.GetTodayValue(ExternalServiceType.AutomaticContentTranslation, "TextLength");
            if (phrasesCountInQuota + phrasesLenght > maxCharsPerDay)
            {
                tenantLogService.GetDiagnosticsLogger().Error("Your daily translation quota would be exceeded.");
                throw new TranslationsQuotaExceededException("Your daily translation quota would be exceeded.");
            }
        }

        /// <summary>
        /// Translate already too big phrase (it returns translation of smaller phrase)
        /// </summary>
        /// <param name="phrase">Original phrase</param>
        /// <param name="toLanguage">Destination language</param>
        /// <returns>Translation of smaller phrase</returns>
        private async Task<string> TranslateSmallerPartAsync(string phrase, string toLanguage)
        {
            // A single phrase that fits the limit needs no splitting. FirstOrDefault covers an
            // empty response list.
            if (phrase.Length <= MaxCharsPerRequest)
            {
                return AzureTranslate(new List<string>(1) { phrase }, toLanguage).FirstOrDefault();
            }
            else
            {
                // Longer phrases are split at word boundaries using the request limit, translated
                // part by part, and joined back in order with nothing added between the parts.
                List<string> phraseParts = TranslationUtils.SplitPhraseByWords(phrase, MaxCharsPerRequest);
                StringBuilder strBuilder = new StringBuilder();
                foreach (string part in phraseParts)
                {
                    try
                    {
                        strBuilder.Append(AzureTranslate(new List<string>(1) { part }, toLanguage).FirstOrDefault());
                    }
                    catch (TranslationServiceOverloadedException)
                    {
                        Log.Info("Translation service overloaded, waiting for limit reset.");
                        await Task.Delay(TimeSpan.FromSeconds(DelayWindowSeconds));
                        strBuilder.Append(AzureTranslate(new List<string>(1) { part }, toLanguage).FirstOrDefault());
                    }
                }
                return strBuilder.ToString();
            }
        }

        /// <summary>
        /// Sends translation request to Microsoft Translation Service
        /// </summary>
        /// <param name="phrases">Texts to translate</param>
        /// <param name="language">Destination language</param>
        /// <returns>Returns the translated text</returns>
        private List<string> AzureTranslate(List<string> phrases, string language)
        {
            // A missing key throws even for an empty list, because this check comes before the
            // empty-list shortcut.
            string key = propertyRepository.AutomaticContentTranslation_Key.Value;
            if (string.IsNullOrEmpty(key))
            {
                throw new TranslationsSecretsInvalidException("No translation key");
            }
            if (phrases.Count == 0)
            {
                return new List<string>();
            }

            string endpoint = TranslatorEndpoint;

            // textType=html has the service treat the input as markup. The target language goes
            // into the query string exactly as passed.
            string route = "/translate?api-version=3.0&to=" + language + "&textType=html";

            // The body is a JSON array of objects with a Text property, one per phrase, in input
            // order.
            string requestContent = JsonConvert.SerializeObject(phrases.Select(p => new { Text = p }).ToArray());

            using (HttpClient client = httpClientFactory.CreateClient())
            {
                // A 15-second timeout applies to each call, so large batches must finish within
                // it.
                client.Timeout = TimeSpan.FromSeconds(15);
                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, endpoint + route))
                {
                    request.Content = new StringContent(requestContent, Encoding.UTF8, "application/json");
                    request.Headers.Add("Ocp-Apim-Subscription-Key", key);
                    request.Headers.Add("Ocp-Apim-Subscription-Region", propertyRepository.AutomaticContentTranslation_Location.Value);

                    // Sends synchronously and reads the body with .Result, so the calling thread
                    // blocks until the service answers.
                    HttpResponseMessage response = client.Send(request);

                    Log.Trace("Translation Service response: {StatusCode}", response.StatusCode);

                    string responseContent = response.Content.ReadAsStringAsync().Result;

                    if (response.IsSuccessStatusCode)
                    {
                        // Each response item holds translations per target language. Only one
                        // target is requested, so the first translation of each item is taken, in
                        // response order.
                        return JsonConvert.DeserializeObject<List<TranslationInfo>>(responseContent).Select(t => t.Translations[0].Text).ToList();
                    }
                    else
                    {
                        // ProcessInvalidStatusCode throws for 400, 429 and 401. For any other
                        // failure status it returns, and the generic exception below is thrown
                        // instead.
                        ProcessInvalidStatusCode(responseContent, response);
                        throw new Exception($"Error while communicating with translation service{FormatDetectionInfoErrorMessage(true)}, response: {response}, status code: {response.StatusCode}");
                    }
                }
            }
        }

        /// <summary>
        /// Detect language of entered sting.
        /// </summary>
        /// <param name="text">Text to detect language</param>
        /// <returns>Locale ID</returns>
        public int DetectLanguage(string text)
        {
            if (!IsTranslationAllowed())
            {
                throw new Exception("AutomaticContentTranslation not enabled");
            }
            // Detection accepts text of any length but sends at most MaxCharsPerRequest
            // characters, e.g. 30,000 characters are cut to the first 25,000.
            if (text.Length > MaxCharsPerRequest)
            {
                text = text[..MaxCharsPerRequest];
            }

            int maxCharsPerDay = propertyRepository.AutomaticContentTranslation_MaxCharsPerDay.Value;
            // The quota is checked against the length after truncation, and that same length is
            // charged once detection succeeds.
            long phrasesCountInQuota = externalServiceService.GetTodayValue(ExternalServiceType.AutomaticContentTranslation, "TextLength");
            if (phrasesCountInQuota + text.Length > maxCharsPerDay)
            {
                tenantLogService.GetDiagnosticsLogger().Error("Your daily translation quota would be exceeded.");
                throw new TranslationsQuotaExceededException("Your daily translation quota would be exceeded.");
            }

            // Returns 0 when the detected language matches none of the supported locales (see
            // GetLocaleId). The quota is still charged in that case.
            int localeId = GetLocaleId(DetectLanguageByAzure(text));
            externalServiceService.UpdateTodayValue(ExternalServiceType.AutomaticContentTranslation, "TextLength", "Translate", null, text.Length);
            return localeId;
        }

        /// <summary>
        /// Gets locale ID based on language from DetectLanguageResult object
        /// </summary>
        /// <param name="result">Azure detect language result</param>
        /// <returns>Locale ID: 1033 -> English, 1029 -> Czech, ...</returns>
        private int GetLocaleId(DetectLanguageResult result)
        {
            List<Common.Model.Database.tLocale> supportedLanguages = localizationService.GetSupportedLanguages().ToList();
            // Compares the service's language code with the two-letter ISO name of each supported
            // locale's culture, e.g. locale 1029 maps to "cs". The first match wins, and no match
            // gives 0.
            Common.Model.Database.tLocale locale = supportedLanguages.FirstOrDefault(language => result.Language == new CultureInfo(language.iLocaleId).TwoLetterISOLanguageName);
            return locale?.iLocaleId ?? 0;            
        }

        /// <summary>
        /// Sends translation detect language request to Microsoft Translation Service
        /// </summary>
        /// <param name="text">Text to detect language</param>
        /// <returns>Returns the detection info</returns>
        private DetectLanguageResult DetectLanguageByAzure(string text)
        {
            string key = propertyRepository.AutomaticContentTranslation_Key.Value;
            if (string.IsNullOrEmpty(key))
            {
                throw new TranslationsSecretsInvalidException("No translation key");
            }

            string endpoint = TranslatorEndpoint;

            // Same request shape as AzureTranslate but aimed at the detect route. No target
            // language is given, and a single text is sent.
            string route = "/detect?api-version=3.0&textType=html";

            string requestContent = JsonConvert.SerializeObject(new List<string>() { text }.Select(p => new { Text = p }).ToArray());

            using (HttpClient client = httpClientFactory.CreateClient())
            {
                client.Timeout = TimeSpan.FromSeconds(15);
                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, endpoint + route))
                {
                    request.Content = new StringContent(requestContent, Encoding.UTF8, "application/json");
                    request.Headers.Add("Ocp-Apim-Subscription-Key", key);
                    request.Headers.Add("Ocp-Apim-Subscription-Region", propertyRepository.AutomaticContentTranslation_Location.Value);

                    HttpResponseMessage response = client.Send(request);

                    Log.Trace("Translation Service response: {StatusCode}", response.StatusCode);

                    string responseContent = response.Content.ReadAsStringAsync().Result;

                    if (response.IsSuccessStatusCode)
                    {
                        // Only one text was sent, so the first result is the detection for it.
                        return JsonConvert.DeserializeObject<List<DetectLanguageResult>>(responseContent)[0];
                    }
                    else
                    {
                        // Passes false so that logged and thrown messages are marked as coming
                        // from language detection.
                        ProcessInvalidStatusCode(responseContent, response, false);
                        throw new Exception($"Error while communicating with translation service, response: {response}, status code: {response.StatusCode}");
                    }
                }
            }
        }

        /// <summary>
        /// Expects the service's error body as JSON with error.code and error.message. It logs both
        /// with the status before mapping the status code to an exception.
        /// </summary>
        private void ProcessInvalidStatusCode(string content, HttpResponseMessage response, bool isTranslation = true)
        {
            using JsonDocument jsonDocument = JsonDocument.Parse(content);
            int errorCode = jsonDocument.RootElement.GetProperty("error").GetProperty("code").GetInt32();
            string errorMsg = jsonDocument.RootElement.GetProperty("error").GetProperty("message").GetString();

            tenantLogService.GetDiagnosticsLogger().Error($"Error while communicating with translation service{FormatDetectionInfoErrorMessage(isTranslation)}, response: {response}, status code: {response.StatusCode}, error code: {errorCode}, message: {errorMsg}");

            switch (response.StatusCode)
            {
                case System.Net.HttpStatusCode.BadRequest:
                    throw new Exception($"Translation service{FormatDetectionInfoErrorMessage(isTranslation)} received bad request");
                // 429 becomes TranslationServiceOverloadedException, which
                // TranslateSmallerPartAsync catches in order to wait and retry.
                case System.Net.HttpStatusCode.TooManyRequests:
                    throw new TranslationServiceOverloadedException($"Translation service{FormatDetectionInfoErrorMessage(isTranslation)} is overloaded");
                case System.Net.HttpStatusCode.Unauthorized:
                    // For 401, only the error code identified by the linked reference is reported
                    // as invalid key or region secrets. Other 401 codes get a generic exception
                    // carrying the service message.
                    switch (errorCode)
                    {
                        // https://learn.microsoft.com/en-us/azure/ai-services/translator/reference/v3-0-error-codes#errorresponse
                        case 401001:
                            throw new TranslationsSecretsInvalidException("Invalid key or location translation secrets");
                        default:
                            throw new Exception($"Error while communicating with translation service{FormatDetectionInfoErrorMessage(isTranslation)}, error message: {errorMsg}");
                    }
            }
        }

        private string FormatDetectionInfoErrorMessage(bool isTranslation)
        {
            // Translation messages get no suffix, and detection messages get " (language
            // detection)" appended to "Translation service".
            return isTranslation ? string.Empty : " (language detection)";
        }
        #endregion Public Methods

        #region Private Fields

        /// <summary>
        /// Assigned once in the constructor and otherwise only read.
        /// </summary>
        IActivationKeyService activationKeyService;
        ILocalizationService localizationService;
        IPropertyRepository propertyRepository;
        IHttpClientFactory httpClientFactory;
        IExternalServiceService externalServiceService;
        ITenantLogService tenantLogService;
        #endregion Private Fields

        #region Const

        private const int MaxCharsPerRequest = 25000; // service limit for text translation
        /// <summary>
        /// Base address for both the translate and detect routes.
        /// </summary>
        private const string TranslatorEndpoint = "https://api.cognitive.microsofttranslator.com";
        /// <summary>
        /// Seconds to wait after a rate-limit response before the single retry in
        /// TranslateSmallerPartAsync.
        /// </summary>
        private const int DelayWindowSeconds = 60;
        #endregion //Const
    }
}
