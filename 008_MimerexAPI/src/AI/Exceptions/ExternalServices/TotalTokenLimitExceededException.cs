/*
 * Built like EmbeddingTokensLimitExceededException: the three standard constructors, no added
 * data, so a catch can only tell them apart by type.
 */
using System;

namespace Mimerex.API.AI.Exceptions.ExternalServices;

public class TotalTokenLimitExceededException : Exception
{
    public TotalTokenLimitExceededException() { }

    public TotalTokenLimitExceededException(string message) : base(message) { }

    public TotalTokenLimitExceededException(string message, Exception innerException) : base(message, innerException) { }
}
