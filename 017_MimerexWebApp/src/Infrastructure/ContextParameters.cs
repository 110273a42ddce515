using Microsoft.AspNetCore.Http;

namespace Mimerex.WebApp.Infrastructure
{
    public class ContextParameters
    {
        /// <summary>
        /// Whether links should be Ordinary (without fragment) instead of provided url links format 
        /// </summary>
        public static bool UseOrdinaryLinks => UsedByOA || IsMobileDevice;

        /// <summary>
        /// Throws when there is no current HttpContext, for example on a background thread.
        /// </summary>
        public static bool UsedByOA => new HttpContextAccessor().HttpContext.IsOutlookAddin();

        public static bool IsMobileDevice
        {
            get
            {
                // Returns false unless the request's MobileDevice item parses as true; it is false
                // when there is no request.
                var isMobileDevice = new HttpContextAccessor().HttpContext?.Items["MobileDevice"];
                return isMobileDevice == null ? false : bool.TryParse(isMobileDevice.ToString(), out var res) ? res : false;
            }
        }
    }
}
