/*
 * An exception type that adds nothing to Exception: it has the three usual constructors and,
 * unlike TokenRateException, keeps no response body.
 */
using System;

namespace Mimerex.API.AI.Exceptions.ExternalServices;

public class EmbeddingTokensLimitExceededException : Exception
{
    public EmbeddingTokensLimitExceededException() { }

    public EmbeddingTokensLimitExceededException(string message) : base(message) { }

    public EmbeddingTokensLimitExceededException(string message, Exception innerException) : base(message, innerException) { }
}
