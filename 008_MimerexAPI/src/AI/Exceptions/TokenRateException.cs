using System;

namespace Mimerex.API.AI.Exceptions;

/// <summary>
/// The AI service refused the request because of its token rate limit (HTTP 429); JsonResponse
/// keeps the service's answer.
/// </summary>
public class TokenRateException : Exception
{
    public TokenRateException(string message, Exception innerException) : base(message, innerException) { }

    public string JsonResponse { get; set; }
}
