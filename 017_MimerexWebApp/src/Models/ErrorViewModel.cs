/*
 * Carries the request identifier for the error view. ShowRequestId is true only for a non-empty
 * identifier, so the view can omit it when it is null or empty.
 */
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models
{
    public class ErrorViewModel
    {
        public string RequestId
        {
            get;
            set;
        }

        /// <summary>
        /// Determines whether [request identifier show].
        /// </summary>
        public bool ShowRequestId
        {
            get
            {
                return !string.IsNullOrEmpty(this.RequestId);
            }
        }
    }
}
