/*
 * Holds the outcome of a command as a completion flag, a message and a URL. Equality and hashing
 * both use all three fields, so two results with the same values compare and hash alike.
 */
using System.Collections.Generic;

namespace Mimerex.Apps.API
{
    public class CommandResult
    {
        public bool Complete { get => complete; set => complete = value; }
        public string Message { get => message; set => message = value; }
        public string Url { get => url; set => url = value; }

        public bool complete;
        public string message;
        public string url;

        /// <summary>
        /// Defaults to an incomplete result with an empty message and URL, so neither string starts
        /// out null.
        /// </summary>
        public CommandResult()
        {
            complete = false;
            message = "";
            url = "";
        }

        public CommandResult(bool complete, string message, string url)
        {
            this.complete = complete;
            this.message = message;
            this.url = url;
        }

        public override bool Equals(object obj)
        {
            if(!(obj is CommandResult crObj))
            {
                return false;
            }

            // Strings compare by value with ordinal ==, so a null message and an empty one are not
            // equal.
            return complete == crObj.complete &&
                   message == crObj.message &&
                   url == crObj.url;
        }

        public override int GetHashCode()
        {
            // Mixes in the same three fields that Equals checks, so equal results share a hash;
            // EqualityComparer<string>.Default returns a fixed value for a null string rather than
            // throwing.
            int hashCode = -110660796;
            hashCode = hashCode * -1521134295 + complete.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(message);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(url);
            return hashCode;
        }
    }
}
