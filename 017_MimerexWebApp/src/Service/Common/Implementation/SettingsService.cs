/*
 * Probes a URL and turns the reply into a ConnectionStatusResult with a status flag, a message and
 * shortened body text. The request goes either through a short-lived HttpClient that uses the
 * process's default credentials or through the injected custom apps client service.
 * PrepareContentFromResponseAsync flattens and trims the body, and on a 200 reply GetVersion pulls
 * a version number from it to use as the message. No exception leaves
 * GetConnectionStatusResultAsync; failures become results with Ok false.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Service;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Resources;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Mimerex.WebApp.Service.Common.Implementation
{
    public class SettingsService : ISettingsService
    {
        private IInternalCustomAppsClientService _customAppsClientService;
        public SettingsService(IInternalCustomAppsClientService customAppsClientService)
        {
            _customAppsClientService = customAppsClientService;
        }

        public async Task<ConnectionStatusResult> GetConnectionStatusResultAsync(string url, bool createClient = true, CancellationToken cancellationToken = default)
        {
            try
            {
                HttpResponseMessage response;
                if (createClient)
                {
                    HttpClientHandler handler = new HttpClientHandler();
                    handler.UseDefaultCredentials = true;

                    using (HttpClient client = new HttpClient(handler))
                    {
                        // When the ten seconds are exceeded, HttpClient throws
                        // TaskCanceledException, which the first catch reports as a timeout, just
                        // as it does for a cancelled token.
                        client.Timeout = TimeSpan.FromSeconds(10);
                        response = await client.GetAsync(url, cancellationToken);
                    }
                }
                else
                {
                    response = await _customAppsClientService.CheckHealthStatus(url, cancellationToken);
                }

                string content = await PrepareContentFromResponseAsync(response, cancellationToken);

                int statusCode = (int)response.StatusCode;
                // Any status other than 200, including other 2xx codes such as 204, is a failure
                // whose message is the code plus the reason, e.g. '404 Not Found'.
                if (statusCode != 200)
                {
                    return new ConnectionStatusResult
                    {
                        Ok = false,
                        Message = $"{statusCode} {response.ReasonPhrase}",
                        Content = content
                    };
                }

                if (string.IsNullOrWhiteSpace(content))
                {
                    return new ConnectionStatusResult
                    {
                        Ok = false,
                        Message = Localization.ResponseBodyIsEmpty
                    };
                }

                // Ok is true even when no version is found; Message and Content are then both
                // empty.
                content = GetVersion(content);

                return new ConnectionStatusResult
                {
                    Ok = true,
                    Message = content,
                    Content = content
                };
            }
            catch (Exception ex) when (ex is TaskCanceledException || ex is OperationCanceledException)
            {
                return new ConnectionStatusResult
                {
                    Ok = false,
                    Message = Localization.ConnectionTimeout,
                };
            }
            catch (Exception ex)
            {
                return new ConnectionStatusResult
                {
                    Ok = false,
                    Message = $"500 {Localization.SomethingWentWrong}",
                    Content = ex.Message
                };
            }
        }

        private static async Task<string> PrepareContentFromResponseAsync(HttpResponseMessage response, CancellationToken cancellationToken)
        {
            var content = await response.Content.ReadAsStringAsync(cancellationToken);
            if (!string.IsNullOrWhiteSpace(content))
            {
                content = content.StripJavaScript(true);
                try
                {
                    using (var jsonDoc = JsonDocument.Parse(content))
                    {
                        // Only a JSON object deserializes into the dictionary. An array, a scalar
                        // or non-JSON text throws, and the empty catch keeps the text unchanged.
                        var dict = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(content);

                        if (dict != null)
                        {
                            var sb = new System.Text.StringBuilder();
                            foreach (var kv in dict)
                            {
                                if (kv.Key != "@odata.context")
                                {
                                    sb.AppendLine($"{kv.Key}: {kv.Value}");
                                }
                            }

                            content = sb.ToString();
                        }
                    }
                }
                catch { }

                // Tags are removed after flattening, and then the text is cut to 500 characters: a
                // 600-character body becomes its first 500 characters plus '...', 503 in all.
                content = Regex.Replace(content, "<.*?>", string.Empty).Trim();
                content = content.Length > 500 ? content.Substring(0, 500) + "..." : content;
            }
            return content;
        }

        private static string GetVersion(string rawVersion)
        {
            var match = Regex.Match(rawVersion, @"(\d+\.\d+\.\d+\.\d+)");
            if (!match.Success)
            {
                match = Regex.Match(rawVersion, @"(\d+\.\d+\.\d+)");
                if (!match.Success)
                {
                    return string.Empty;
                }
            }

            // A component too large for an int fails the parse and gives an empty string.
            if (!Version.TryParse(match.Groups[1].Value, out var version))
            {
                return string.Empty;
            }

            return version.ToDisplayString();
        }
    }
}
