/*
 * Tests whether a remote endpoint answers, for a settings page. It fetches the URL either with a
 * named HttpClient or through the custom-apps client service. The response body is turned into
 * short plain text, and on status 200 a version number is pulled from it. Every failure comes back
 * as a ConnectionStatusResult with Ok false, not as an exception.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Mimerex.WebApp.Service.Common
{
    public class SettingsService(IInternalCustomAppsClientService customAppsClientService, IHttpClientFactory httpClientFactory) : Interfaces.ISettingsService
    {
        private IInternalCustomAppsClientService customAppsClientService = customAppsClientService;

        private IHttpClientFactory httpClientFactory = httpClientFactory;

        /// <summary>
        /// When createClient is true, the URL is fetched directly. When it is false, the URL is
        /// passed to CheckHealthStatus. Both paths share the same checks of the response that
        /// follow.
        /// </summary>
        public async Task<ConnectionStatusResult> GetConnectionStatusResultAsync(string url, bool createClient = true, CancellationToken cancellationToken = default)
        {
            try
            {
                HttpResponseMessage response;
                if (createClient)
                {
                    using var client = httpClientFactory.CreateClient("SettingsConnectionCheck");
                    response = await client.GetAsync(url, cancellationToken);
                }
                else
                {
                    response = await customAppsClientService.CheckHealthStatus(url, cancellationToken);
                }

                // A null response from the client service is reported like an empty body.
                if (response == null)
                {
                    return new ConnectionStatusResult()
                    {
                        Ok = false,
                        Message = Resources.Localization.ResponseBodyIsEmpty,
                    };
                }

                // Prepare content
                var content = await PrepareContentFromResponseAsync(response, cancellationToken);
                // Only exactly 200 counts as success. A 204, for example, fails with "204 No
                // Content" and any body text.
                var httpStatusCode = (int)response.StatusCode;

                if (httpStatusCode != 200)
                {
                    return new ConnectionStatusResult()
                    {
                        Ok = false,
                        Message = $"{httpStatusCode} {response.ReasonPhrase}",
                        Content = content,
                    };
                }

                // The content has already been stripped and trimmed, so a body of only tags or
                // script also counts as empty.
                if (string.IsNullOrWhiteSpace(content))
                {
                    return new ConnectionStatusResult()
                    {
                        Ok = false,
                        Message = Resources.Localization.ResponseBodyIsEmpty,
                    };
                }

                // Parse version
                content = GetVersion(content);
                // Ok is true even when no version is found; Message and Content are then both
                // empty strings.
                return new ConnectionStatusResult()
                {
                    Ok = true,
                    Message = content,
                    Content = content,
                };
            }
            catch (Exception e) when (e is TaskCanceledException || e is OperationCanceledException)
            {
                // HttpClient timeouts surface as TaskCanceledException, so they land here along
                // with explicit cancellation.
                return new ConnectionStatusResult()
                {
                    Ok = false,
                    Message = Resources.Localization.ConnectionTimeout,
                };
            }
            catch (Exception e)
            {
                // The "500" prefix is fixed text, not the remote status. The exception message
                // goes into Content.
                return new ConnectionStatusResult()
                {
                    Ok = false,
                    Message = "500 " + Resources.Localization.SomethingWentWrong,
                    Content = e.Message,
                };
            }
        }

        /// <summary>
        /// First removes JavaScript. A JSON object body is then rewritten as one "key: value" line
        /// per property. Tags are removed, the text is trimmed and cut to 500 characters. A body
        /// that is JSON but not an object, such as an array, fails deserialization and is kept as
        /// text.
        /// </summary>
        private async static Task<string> PrepareContentFromResponseAsync(HttpResponseMessage response, CancellationToken cancellationToken)
        {
            var content = await response.Content.ReadAsStringAsync(cancellationToken);
            if (!string.IsNullOrWhiteSpace(content))
            {
                // Strip JS
                content = Mimerex.API.Utils.StringExtensions.StripJavaScript(content, true);

                // Try parse JSON and convert to KeyValue plain text
                try
                {
                    using var doc = JsonDocument.Parse(content);
                    var dict = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(content);
                    if (dict != null)
                    {
                        var sb = new System.Text.StringBuilder();
                        foreach (var kvp in dict)
                        {
                            // OData context is not readable
                            if (kvp.Key != "@odata.context")
                            {
                                // JsonElement renders a string property as its raw value, so
                                // {"version":"1.2.3"} becomes "version: 1.2.3". Nested objects
                                // appear as their raw JSON.
                                sb.AppendLine($"{kvp.Key}: {kvp.Value}");
                            }
                        }
                        content = sb.ToString();
                    }
                }
                catch
                {
                    // not valid JSON, continue
                }
                // Strip HTML tags and trim
                content = Regex.Replace(content, @"<.*?>", string.Empty).Trim();

                // Truncate to 500 characters
                content = content.Length > 500 ? content.Substring(0, 500) + "..." : content;
            }

            return content;
        }

        private static string GetVersion(string rawVersion)
        {
            // Try to parse 4 part version
            var match = Regex.Match(rawVersion, @"(\d+\.\d+\.\d+\.\d+)");
            if (!match.Success)
            {
                // Try to parse 3 part version
                match = Regex.Match(rawVersion, @"(\d+\.\d+\.\d+)");
                if (!match.Success)
                {
                    return string.Empty;
                }
            }

            if (Version.TryParse(match.Groups[1].Value, out var version))
            {
                return version.ToDisplayString();
            }

            return string.Empty;
        }
    }
}
