using System;

namespace Mimerex.ActivationKey
{
    /// <summary>
    /// Raised when a key is refused or a module that a feature needs is not activated.
    /// </summary>
    public class ActivationKeyException : Exception
    {
        public ActivationKeyException(string message) : base(message)
        {
        }
    }
}
