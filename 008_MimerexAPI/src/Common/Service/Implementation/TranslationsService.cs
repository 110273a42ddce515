/*
 * Translates text and detects its language through the Translator REST service. Every call is
 * guarded by module activation, a tenant setting and a daily character quota that is tracked
 * through IExternalServiceService. The private translation paths turn null phrases into empty
 * strings and check the total length against today's recorded usage. When the total fits
 * MaxCharsPerRequest they send one batch request and record the characters used afterwards. Only
 * the async path splits longer input: it sends each phrase separately and breaks over-long phrases
 * by words, retrying a part once after DelayWindowSeconds when the service reports overload.
 * DetectLanguage truncates its input, checks the same quota and maps the detected code to a
 * supported locale id. HTTP errors are logged to the tenant diagnostics logger and turned into
 * typed exceptions.
 */
using Mimerex.API.Common.Exceptions;
using Mimerex.API.Common.Model.ExternalServices;
using Mimerex.API.Common.Model.Translations;
using Newtonsoft.Json;
using System.Globalization;
using System.Net.Mime;
using System.Text;
using System.Text.Json;

namespace Mimerex.API.Common.Service.Implementation
{
    internal class TranslationsService : ServiceBase, ITranslationsService
    {
        private readonly IActivationKeyService activationKeyService;
        private readonly ILocalizationService localizationService;
        private readonly Mimerex.API.Common.Repository.IPropertyRepository propertyRepository;
        private readonly IHttpClientFactory httpClientFactory;
        private readonly IExternalServiceService externalServiceService;
        private readonly ITenantLogService tenantLogService;

        /// <summary>
        /// Upper bound in characters for one request, counted over all phrases of a batch.
        /// Translate rejects larger input up front, while TranslateAsync splits it.
        /// </summary>
        private const int MaxCharsPerRequest = 25000;
        private const string TranslatorEndpoint = "https://api.cognitive.microsofttranslator.com";
        /// <summary>
        /// Seconds TranslateSmallerPartAsync waits after a 429 response before its single retry of
        /// the same part.
        /// </summary>
        private const int DelayWindowSeconds = 60;

        public TranslationsService(IActivationKeyService activationKeyService, ILocalizationService localizationService, Mimerex.API.Common.Repository.IPropertyRepository propertyRepository, IHttpClientFactory httpClientFactory, IExternalServiceService externalServiceService, ITenantLogService tenantLogService)
        {
            this.activationKeyService = activationKeyService;
            this.localizationService = localizationService;
            this.propertyRepository = propertyRepository;
            this.httpClientFactory = httpClientFactory;
            this.externalServiceService = externalServiceService;
            this.tenantLogService = tenantLogService;
        }

        /// <summary>
        /// Synchronous entry point. It throws when translation is not allowed, and an inactive
        /// module throws its own message from IsTranslationAllowed first. Input above
        /// MaxCharsPerRequest is rejected before any quota check or request, so this path never
        /// splits. phrases must not be null: the trace tolerates null, but the length sum does not.
        /// </summary>
        public List<string> Translate(List<string> phrases, string toLanguage)
        {
            Log.Trace("{PhrasesCount}", phrases?.Count ?? 0);

            if (!IsTranslationAllowed())
            {
                throw new Exception("AutomaticContentTranslation not enabled");
            }

            // Null phrases count as zero length in this check.
            if (PhrasesTotalLenght(phrases) > MaxCharsPerRequest)
            {
                throw new TranslationRequestLenghtExceeded($"Phrase is too long, max length is {MaxCharsPerRequest} characters.");
            }
            return TranslatePhrases(phrases, toLanguage);
        }

        /// <summary>
        /// Async entry point. There is no length check here, so input above MaxCharsPerRequest is
        /// split in TranslatePhrasesAsync instead of being rejected.
        /// </summary>
        public async Task<List<string>> TranslateAsync(List<string> phrases, string toLanguage)
        {
            Log.Trace("{PhrasesCount}", phrases?.Count ?? 0);

            if (!IsTranslationAllowed())
            {
                throw new Exception("AutomaticContentTranslation not enabled");
            }

            return await TranslatePhrasesAsync(phrases, toLanguage);
        }

        /// <summary>
        /// With skipException true, an inactive module returns false instead of throwing. When the
        /// module is active, the result is the tenant's AutomaticContentTranslation_Enabled
        /// setting.
        /// </summary>
        public bool IsTranslationAllowed(bool skipException = false)
        {
            if (!activationKeyService.IsModuleActivated(2494))
            {
                if (skipException)
                {
                    return false;
                }
                throw new Exception("AutomaticContentTranslation module is not activated.");
            }

            return propertyRepository.AutomaticContentTranslation_Enabled.Value;
        }

        /// <summary>
        /// Sums the phrase lengths, counting null phrases as 0; the list itself must not be null.
        /// Example: ["abc", null, "de"] gives 5.
        /// </summary>
        private int PhrasesTotalLenght(List<string> phrases)
        {
            return phrases.Sum(p => p?.Length ?? 0);
        }

        /// <summary>
        /// Checks the quota against the whole batch before calling the service. For example, with
        /// 90,000 characters used today, a limit of 100,000 and 12,000 new characters, 102,000 &gt;
        /// 100,000 throws. Usage is recorded only after AzureTranslate returns, so a request that
        /// throws adds nothing to the day's total.
        /// </summary>
        private List<string> TranslatePhrases(List<string> phrases, string toLanguage)
        {
            List<string> result = new List<string>();
            List<string> safePhrases = phrases.Select(p => p ?? string.Empty).ToList();
            int maxCharsPerDay = propertyRepository.AutomaticContentTranslation_MaxCharsPerDay.Value;

            int phrasesLenght = PhrasesTotalLenght(safePhrases);
            int currentSum = externalServiceService.GetTodayValue(ExternalServiceType.AutomaticContentTranslation, "TextLength");

            if (currentSum + phrasesLenght > maxCharsPerDay)
            {
                throw new TranslationsQuotaExceededException("Your daily translation quota would be exceeded.");
            }

            // Repeats the length check that Translate already performed before calling this
            // method.
            if (phrasesLenght <= MaxCharsPerRequest)
            {
                result.AddRange(AzureTranslate(safePhrases, toLanguage));
                externalServiceService.UpdateTodayValue(ExternalServiceType.AutomaticContentTranslation, "TextLength", "Translate", null, phrasesLenght);
            }
            else
            {
                throw new TranslationRequestLenghtExceeded($"Phrase is too long, max length is {MaxCharsPerRequest} characters.");
            }
            return result;
        }

        /// <summary>
        /// Applies the same quota rule to the full total before any splitting, so all phrases
        /// together must fit the remaining daily allowance. Above MaxCharsPerRequest, each phrase
        /// is sent separately and usage is recorded after each one. If a later phrase fails, the
        /// earlier phrases stay counted and the exception carries no partial result.
        /// </summary>
        private async Task<List<string>> TranslatePhrasesAsync(List<string> phrases, string toLanguage)
        {
            List<string> result = new List<string>();
            List<string> safePhrases = phrases.Select(p => p ?? string.Empty).ToList();

            int phrasesLenght = PhrasesTotalLenght(safePhrases);

            CheckTranslationQuota(phrasesLenght);
            // Pokud je celá fráze kratší než limit, pošleme ji hromadně
            if (phrasesLenght <= MaxCharsPerRequest)
            {
                result.AddRange(AzureTranslate(safePhrases, toLanguage));
                externalServiceService.UpdateTodayValue(ExternalServiceType.AutomaticContentTranslation, "TextLength", "Translate", null, phrasesLenght);
            }
            else
            {
                // Each phrase becomes its own request, even short ones, and result keeps the input
                // order.
                foreach (string phrase in safePhrases)
                {
                    result.Add(await TranslateSmallerPartAsync(phrase, toLanguage));
                    externalServiceService.UpdateTodayValue(ExternalServiceType.AutomaticContentTranslation, "TextLength", "Translate", null, phrase.Length);
                }
            }
            return result;
        }

        /// <summary>
        /// Shared quota guard: it logs to the tenant diagnostics logger and then throws
        /// TranslationsQuotaExceededException. It only reads usage, and callers record usage after
        /// translating.
        /// </summary>
        private void CheckTranslationQuota(int phrasesLenght)
        {
            int maxCharsPerDay = propertyRepository.AutomaticContentTranslation_MaxCharsPerDay.Value;
            int currentSum = externalServiceService.GetTodayValue(ExternalServiceType.AutomaticContentTranslation, "TextLength");

            if (currentSum + phrasesLenght > maxCharsPerDay)
            {
                tenantLogService.GetDiagnosticsLogger().Error("Your daily translation quota would be exceeded.");
                throw new TranslationsQuotaExceededException("Your daily translation quota would be exceeded.");
            }
        }

        /// <summary>
        /// A phrase within MaxCharsPerRequest goes out as a single request. A longer phrase is
        /// split by SplitPhraseByWords using that limit, each part is translated on its own, and
        /// the translations are appended in order without any separator. An overload on a part
        /// waits DelayWindowSeconds and retries that part once; a second overload or any other
        /// error propagates.
        /// </summary>
        private async Task<string> TranslateSmallerPartAsync(string phrase, string toLanguage)
        {
            if (phrase.Length <= MaxCharsPerRequest)
            {
                // The list holds exactly one phrase, so FirstOrDefault is its translation.
                return AzureTranslate(new List<string>(1) { phrase }, toLanguage).FirstOrDefault();
            }

            List<string> parts = Mimerex.API.Utils.TranslationUtils.SplitPhraseByWords(phrase, MaxCharsPerRequest);

            StringBuilder strBuilder = new StringBuilder();
            foreach (string part in parts)
            {
                try
                {
                    strBuilder.Append(AzureTranslate(new List<string>(1) { part }, toLanguage).FirstOrDefault());
                }
                catch (TranslationServiceOverloadedException)
                {
                    Log.Info("Translation service overloaded, waiting for limit reset.");
                    // The delay is awaited, but the translation calls themselves are synchronous
                    // and block the thread.
                    await Task.Delay(TimeSpan.FromSeconds(DelayWindowSeconds));
                    strBuilder.Append(AzureTranslate(new List<string>(1) { part }, toLanguage).FirstOrDefault());
                }
            }

            return strBuilder.ToString();
        }
        /// <summary>
        /// Sends one POST to the translate route for the whole list with textType=html, and returns
        /// the first translation of each result in the order the response lists them. The key is
        /// checked before the empty-list shortcut, so an empty list still throws when no key is
        /// configured. Each call creates its own HttpClient from the factory with a 15-second
        /// timeout, and it blocks on Send and on reading the body.
        /// </summary>
        private List<string> AzureTranslate(List<string> phrases, string language)
        {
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
            string route = $"/translate?api-version=3.0&to={language}&textType=html";

            // The body is a JSON array with one object per phrase, each carrying a Text property.
            object[] body = phrases.Select(p => new { Text = p }).ToArray();
            string requestBody = JsonConvert.SerializeObject(body);
            using HttpClient client = httpClientFactory.CreateClient();
            client.Timeout = TimeSpan.FromSeconds(15);

            using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, endpoint + route);

            request.Content = new StringContent(requestBody, Encoding.UTF8, MediaTypeNames.Application.Json);
            // The key and region headers are read from tenant properties on every call.
            request.Headers.Add("Ocp-Apim-Subscription-Key", key);
            request.Headers.Add("Ocp-Apim-Subscription-Region", propertyRepository.AutomaticContentTranslation_Location.Value);

            HttpResponseMessage response = client.Send(request);
            Log.Trace("Translation Service response: {StatusCode}", response.StatusCode);
            string result = response.Content.ReadAsStringAsync().Result;
            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<List<TranslationResult>>(result)
                              .Select(t => t.Translations[0].Text)
                              .ToList();
            }
            else
            {
                // For 400, 429 and 401 ProcessInvalidStatusCode throws a more specific exception,
                // so the generic exception below is reached only for other status codes.
                ProcessInvalidStatusCode(result, response);
                throw new Exception($"Error while communicating with translation service{FormatDetectionInfoErrorMessage(true)}, response: {response}, status code: {response.StatusCode}");
            }
        }

        /// <summary>
        /// Detects the language of one text and returns the matching supported locale id, or 0 when
        /// none matches. Text longer than MaxCharsPerRequest is truncated rather than rejected, and
        /// only the sent length is checked against the quota and then recorded. Example: 30,000
        /// characters sends and counts 25,000. Usage is recorded under the same "Translate" label
        /// as translations, and text must not be null.
        /// </summary>
        public int DetectLanguage(string text)
        {
            if (!IsTranslationAllowed())
            {
                throw new Exception("AutomaticContentTranslation not enabled");
            }

            if (text.Length > MaxCharsPerRequest)
            {
                text = text.Substring(0, MaxCharsPerRequest);
            }

            int maxCharsPerDay = propertyRepository.AutomaticContentTranslation_MaxCharsPerDay.Value;
            int currentSum = externalServiceService.GetTodayValue(ExternalServiceType.AutomaticContentTranslation, "TextLength");

            if (currentSum + text.Length > maxCharsPerDay)
            {
                tenantLogService.GetDiagnosticsLogger().Error("Your daily translation quota would be exceeded.");
                throw new TranslationsQuotaExceededException("Your daily translation quota would be exceeded.");
            }

            int locale = GetLocaleId(DetectLanguageByAzure(text));

            externalServiceService.UpdateTodayValue(ExternalServiceType.AutomaticContentTranslation, "TextLength", "Translate", null, text.Length);

            return locale;
        }

        private int GetLocaleId(Common.Model.Translations.DetectLanguageResult result)
        {
            // Compares the service's language code with each supported locale's two-letter ISO
            // name through CultureInfo. If several supported locales share a two-letter code, the
            // first one that GetSupportedLanguages lists wins.
            int localeId = localizationService.GetSupportedLanguages().FirstOrDefault(language => result.Language == new CultureInfo(language.iLocaleId).TwoLetterISOLanguageName)?.iLocaleId ?? 0;
            return localeId;
        }

        /// <summary>
        /// Uses the same request setup as AzureTranslate, but against the detect route with a
        /// single text, and returns the first element of the response array.
        /// </summary>
        private Common.Model.Translations.DetectLanguageResult DetectLanguageByAzure(string text)
        {
            string key = propertyRepository.AutomaticContentTranslation_Key.Value;

            if (string.IsNullOrEmpty(key))
            {
                throw new TranslationsSecretsInvalidException("No translation key");
            }

            string endpoint = TranslatorEndpoint;
            string route = $"/detect?api-version=3.0&textType=html";

            object[] body = new List<string> { text }.Select(p => new { Text = p }).ToArray();
            string requestBody = JsonConvert.SerializeObject(body);
            using (HttpClient client = httpClientFactory.CreateClient())
            {
                client.Timeout = TimeSpan.FromSeconds(15);
                using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, endpoint + route);

                request.Content = new StringContent(requestBody, Encoding.UTF8, MediaTypeNames.Application.Json);
                request.Headers.Add("Ocp-Apim-Subscription-Key", key);
                request.Headers.Add("Ocp-Apim-Subscription-Region", propertyRepository.AutomaticContentTranslation_Location.Value);

                HttpResponseMessage response = client.Send(request);
                Log.Trace("Translation Service response: {StatusCode}", response.StatusCode);
                string result = response.Content.ReadAsStringAsync().Result;

                if (response.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<List<Common.Model.Translations.DetectLanguageResult>>(result)[0];
                }
                else
                {
                    // Passing false adds the language-detection marker to both the logged and the
                    // thrown messages.
                    ProcessInvalidStatusCode(result, response, false);
                    throw new Exception($"Error while communicating with translation service, response: {response}, status code: {response.StatusCode}");
                }
            }
        }

        /// <summary>
        /// Expects the error body to be JSON with an integer error.code and a string error.message.
        /// Parsing happens before any status check, so a body of another shape throws from
        /// JsonDocument or GetProperty instead. Every error is logged before anything is thrown. A
        /// 400 throws a plain Exception, and a 429 throws TranslationServiceOverloadedException,
        /// the only case that TranslateSmallerPartAsync retries. A 401 throws
        /// TranslationsSecretsInvalidException when the code is 401001 and a plain Exception
        /// otherwise. Any other status returns normally and leaves the throwing to the caller.
        /// </summary>
        private void ProcessInvalidStatusCode(string content, HttpResponseMessage response, bool isTranslation = true)
        {
            using JsonDocument doc = JsonDocument.Parse(content);
            int errorCode = doc.RootElement.GetProperty("error").GetProperty("code").GetInt32();
            string errorMessage = doc.RootElement.GetProperty("error").GetProperty("message").GetString();
            tenantLogService.GetDiagnosticsLogger().Error($"Error while communicating with translation service{FormatDetectionInfoErrorMessage(isTranslation)}, response: {response}, status code: {response.StatusCode}, error code: {errorCode}, message: {errorMessage}");
            if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                throw new Exception($"Translation service{FormatDetectionInfoErrorMessage(isTranslation)} received bad request");
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.TooManyRequests)
            {
                throw new TranslationServiceOverloadedException($"Translation service{FormatDetectionInfoErrorMessage(isTranslation)} is overloaded");
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                if (errorCode == 401001)
                {
                    throw new TranslationsSecretsInvalidException("Invalid key or location translation secrets");
                }
                else
                {
                    throw new Exception($"Error while communicating with translation service{FormatDetectionInfoErrorMessage(isTranslation)}, error message: {errorMessage}");
                }
            }
        }

        /// <summary>
        /// Returns " (language detection)" for detection and an empty suffix for translation, so a
        /// message reads for example "Translation service (language detection) is overloaded".
        /// </summary>
        private string FormatDetectionInfoErrorMessage(bool isTranslation)
        {
            if (!isTranslation)
            {
                return " (language detection)";
            }

            return string.Empty;
        }
    }
}
