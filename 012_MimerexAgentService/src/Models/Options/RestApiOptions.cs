/*
 * Binds the REST API settings and exposes a validated, normalized base URL.
 */
using System;
using Mimerex.AgentService.Exceptions;

namespace Mimerex.AgentService.Models.Options;

public class RestApiOptions
{
    public const string RestApi = "RestApi";

    public string RestApiUrl { get; set; }

    public string AuthenticationCode { get; set; }

    public string Url
    {
        get
        {
            if (string.IsNullOrWhiteSpace(RestApiUrl))
            {
                throw new AgentServiceException("Rest Api URL is not set");
            }

            return new Uri(RestApiUrl).AbsoluteUri.Trim();
        }
    }
}
