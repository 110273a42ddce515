/*
 * Loads and saves conversational language understanding settings, choosing between a default key
 * and endpoint from configuration and custom values stored in database properties. Load derives
 * the enabled, default-available and custom-selected flags. CheckEndSave writes the chosen values
 * back. For custom values it enables the service and tests them with a live key-phrase request,
 * reverting all three properties if the request throws.
 */
namespace Mimerex.WebApp.Models.Settings;

using API.Common;
using API.AI;
using Infrastructure;
using Microsoft.Extensions.Configuration;

public class CLUSettings : ExternalServiceSettings
{
    public string EndpointUrl { get; set; }
    public string Key { get; set; }

    public bool CheckEndSave(IConfiguration configuration)
    {
        // Enabling needs both activated automatic content translation and the user's choice;
        // otherwise the stored key and endpoint are cleared and the enabled flag is set false.
        bool canBeEnabled = ActivationHelper.IsAutomaticContentTranslationActivated && IsEnabled;
        if (canBeEnabled)
        {
            string customKey = Key;
            string customUrl = EndpointUrl;

            // Choosing the configuration default clears the stored custom values, so a later Load
            // sees no custom override.
            if (!CustomSelected && HasDefault)
            {
                customKey = null;
                customUrl = null;
                DbProperty.ConversationalLanguageUnderstanding_Key = customKey;
                DbProperty.ConversationalLanguageUnderstanding_EndpointUrl = customUrl;
            }
            else
            {
                // Custom values need a non-empty key and an absolute, well-formed URL; if they
                // fail, the method returns false without changing stored values.
                if (string.IsNullOrEmpty(customKey) || string.IsNullOrEmpty(customUrl) || !Uri.IsWellFormedUriString(customUrl, UriKind.Absolute))
                    return false;

                try
                {
                    // The new values are stored before the test request, and any exception from it
                    // falls through to the revert below.
                    DbProperty.ConversationalLanguageUnderstanding_Enabled = true;
                    DbProperty.ConversationalLanguageUnderstanding_Key = customKey;
                    DbProperty.ConversationalLanguageUnderstanding_EndpointUrl = customUrl;

                    var test = TextAnalytics.ExtractKeyPhrases("VPN");
                    return true;
                }
                catch { /* in case of error from CLU service, revert changes */ }
                DbProperty.ConversationalLanguageUnderstanding_Enabled = false;
                DbProperty.ConversationalLanguageUnderstanding_Key = null;
                DbProperty.ConversationalLanguageUnderstanding_EndpointUrl = null;
                return false;
            }
        }
        else
        {
            DbProperty.ConversationalLanguageUnderstanding_Key = null;
            DbProperty.ConversationalLanguageUnderstanding_EndpointUrl = null;
        }
        // Reached on the default path and on the disabled path, both of which report success.
        DbProperty.ConversationalLanguageUnderstanding_Enabled = canBeEnabled;
        return true;
    }

    public CLUSettings Load(IConfiguration configuration)
    {
        var customKey = configuration["ConversationalLanguageUnderstandingKey"];
        var customUrl = configuration["ConversationalLanguageUnderstandingEndpointUrl"];

        IsEnabled = DbProperty.ConversationalLanguageUnderstanding_Enabled;
        // The configuration default counts only when both entries are present and the URL is
        // absolute.
        HasDefault = !string.IsNullOrEmpty(customKey) && !string.IsNullOrEmpty(customUrl) && Uri.IsWellFormedUriString(customUrl, UriKind.Absolute);

        var hasCustomDefault = DbProperty.ConversationalLanguageUnderstanding_Key != null && DbProperty.ConversationalLanguageUnderstanding_EndpointUrl != null;
        // Stored values count as custom only when both are set and at least one differs from
        // configuration; for example, the same key with a different URL still selects custom.
        CustomSelected = hasCustomDefault && (customKey != DbProperty.ConversationalLanguageUnderstanding_Key || customUrl != DbProperty.ConversationalLanguageUnderstanding_EndpointUrl);
        if (CustomSelected)
        {
            Key = DbProperty.ConversationalLanguageUnderstanding_Key;
            EndpointUrl = DbProperty.ConversationalLanguageUnderstanding_EndpointUrl;
        }

        return this;
    }
}
