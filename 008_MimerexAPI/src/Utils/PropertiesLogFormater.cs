/*
 * Renders extra key/value context for an NLog event under the layout name "PropertiesRender".
 * Append gathers pairs in a fixed order: the ambient ScopeContext properties, then the current
 * person ID from ProviderSetting when the context lacks it, then the first event parameter that is
 * a sequence of string pairs, then the event properties, and last the exception's Data with noise
 * keys filtered out. Every item goes through the same spacing rule. In SingleLine mode, Separator
 * goes between the items written by this call. Otherwise each item starts a new line whenever the
 * buffer is not empty.
 */
using Mimerex.API.Setting;
using NLog;
using NLog.LayoutRenderers;
using System.Collections;
using System.Collections.Specialized;
using System.Text;

namespace Mimerex.API.Utils
{
    [LayoutRenderer("PropertiesRender")]
    public class PropertiesLogFormater : LayoutRenderer
    {
        /// <summary>
        /// Used for logging divider: beggining of current request
        /// </summary>
        public const string DividerMark = "---";

        private const string NoAdditionalPropertiesSingleLineMessage = "No additional properties provided";


        /// <summary>
        /// Separator between properties if <see cref="SingleLine"/> is true.
        /// </summary>
        public string Separator { get; set; } = ", ";

        /// <summary>
        /// Gets or sets whenever all key/value pairs should be printed in one line.
        /// </summary>
        public bool SingleLine { get; set; }

        /// <summary>
        /// Gets or sets whenever the current person ID should be included in rendered properties.
        /// </summary>
        public bool IncludeCurrentPersonId { get; set; } = true;

        protected override void Append(StringBuilder builder, LogEventInfo logEvent)
        {
            // The buffer may already hold text from other layout parts, so initialLength marks
            // where this renderer's output begins. The separator logic and the placeholder test
            // compare against it instead of zero.
            var initialLength = builder.Length;

            var ctx = ScopeContext.GetAllProperties();
            if (ctx != null && ctx.Any())
            {
                AppendKVPairs(ctx.Select(p => new KeyValuePair<string, string>(p.Key, $"{p.Value}")), builder, initialLength);
            }

            // append current person if not provided in context
            if (IncludeCurrentPersonId && ProviderSetting.ApplicationContextProvider != null && ctx != null)
            {
                // The key match ignores case, so a scope property named "current person id" also
                // suppresses the lookup and keeps the ID from being printed twice.
                bool hasContextPerson = ctx.Any(p => string.Equals(p.Key, "Current person ID", StringComparison.OrdinalIgnoreCase));
                if (!hasContextPerson)
                {
                    int personId = ProviderSetting.ApplicationContextProvider.GetCurrentPersonId();
                    // A zero or negative ID is treated as no current person, and nothing is
                    // written.
                    if (personId > 0)
                    {
                        if (SingleLine)
                        {
                            EnsureSeparator(builder, initialLength);
                        }
                        else if (builder.Length > 0)
                            builder.Append(Environment.NewLine);

                        builder.Append("Current person ID: " + personId);
                    }
                }
            }

            // append log event parameters if those are key - value pairs
            var paramsDict = logEvent.Parameters?.FirstOrDefault(param => param is IEnumerable<KeyValuePair<string, string>>) as IEnumerable<KeyValuePair<string, string>>;
            // Only the first parameter that is a sequence of string pairs is used; any later one
            // is ignored.
            if (paramsDict != null)
            {
                AppendKVPairs(paramsDict, builder, initialLength);
            }

            // append custom properties
            if (logEvent.Properties?.Count > 0)
            {
                // Keys and values become text through interpolation, so a null value prints as
                // nothing after the colon.
                AppendKVPairs(logEvent.Properties.Cast<KeyValuePair<object, object>>().Select(p => new KeyValuePair<string, string>($"{p.Key}", $"{p.Value}")), builder, initialLength);
            }

            // append exception properties
            if (logEvent.Exception?.Data != null)
            {
                // This step runs last, so exception details follow all the other pairs.
                AppendDict(logEvent.Exception.Data, builder, initialLength);
            }

            // if neither context, nor parameters nor properties are provided print a placeholder message in SingleLine mode
            if (SingleLine && builder.Length == initialLength)
            {
                builder.Append(NoAdditionalPropertiesSingleLineMessage);
            }
        }

        private void AppendKVPairs(IEnumerable<KeyValuePair<string, string>> Params, StringBuilder builder, int initialLength)
        {
            foreach (var paramPair in Params)
            {
                if (SingleLine)
                {
                    // In multi-line mode the newline test uses the whole buffer length rather than
                    // initialLength. So the first pair also starts on a new line when other layout
                    // text comes before it.
                    EnsureSeparator(builder, initialLength);
                }
                else if (builder.Length > 0)
                    builder.Append(Environment.NewLine);

                // A pair whose key and value both equal DividerMark is printed as a dashed rule
                // instead of as "key: value".
                if(paramPair.Key == DividerMark && paramPair.Value == DividerMark)
                {
                    // print output divider
                    builder.Append("---------------------------");
                    continue;
                }

                builder.Append(paramPair.Key);
                builder.Append(": ");
                builder.Append(paramPair.Value);
            }
        }

        private void AppendDict(IDictionary Params, StringBuilder builder, int initialLength)
        {
            Params = RemoveUnnecesaryData(Params);

            foreach (DictionaryEntry paramPair in Params)
            {
                if (SingleLine)
                {
                    EnsureSeparator(builder, initialLength);
                }
                else if (builder.Length > 0)
                    builder.Append(Environment.NewLine);

                // Keys are cast to string here and in RemoveUnnecesaryData, so exception Data is
                // expected to use string keys.
                if ((string)paramPair.Key == DividerMark && (string)paramPair.Value == DividerMark)
                {
                    // print output divider
                    builder.Append("---------------------------");
                    continue;
                }

                builder.Append(paramPair.Key);
                builder.Append(": ");
                builder.Append(paramPair.Value);
            }
        }

        private void EnsureSeparator(StringBuilder builder, int initialLength)
        {
            // Nothing is added before the first item of this call, so the output never starts with
            // the separator.
            if (builder.Length <= initialLength)
            {
                return;
            }

            // Skipping when the buffer already ends with Separator prevents a doubled separator.
            // For example, with ", " after "A: 1, ", the next item is written directly.
            if (EndsWithSeparator(builder))
            {
                return;
            }

            builder.Append(Separator);
        }

        private bool EndsWithSeparator(StringBuilder builder)
        {
            if (builder.Length < Separator.Length)
            {
                return false;
            }

            for (var i = 0; i < Separator.Length; ++i)
            {
                if (builder[builder.Length - Separator.Length + i] != Separator[i])
                {
                    return false;
                }
            }

            return true;
        }

        private OrderedDictionary RemoveUnnecesaryData(IDictionary Params)
        {
            // Matching ignores case, so "DATE" or "content-type" are removed too. The filtered
            // copy keeps the original entry order.
            HashSet<string> keysToRemove = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { 
                "HelpLink.ProdName",
                "HelpLink.ProdVer",
                "HelpLink.EvtSrc",
                "HelpLink.EvtID",
                "HelpLink.BaseHelpUrl",
                "HelpLink.LinkId",
                "OriginalClientConnectionId",
                "RoutingDestination",
                "request-id",
                "client-request-id",
                "x-ms-ags-diagnostic",
                "Date",
                "Content-Length",
                "Content-Type",
                "Cache-Control",
                "Strict-Transport-Security",
                "HttpResponseHeaders"
            };

            // Create a new OrderedDictionary to preserve order
            OrderedDictionary filteredParams = new OrderedDictionary();

            foreach (DictionaryEntry entry in Params.Cast<DictionaryEntry>().Where(kvp => !keysToRemove.Contains((string)kvp.Key)))
            {
                filteredParams.Add(entry.Key, entry.Value);
            }

            return filteredParams;
        }
    }
}
