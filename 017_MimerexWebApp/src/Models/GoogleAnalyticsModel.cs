/*
 * Builds the Google Analytics snippet from two database-backed settings and hands out one shared
 * instance of this model. The tracking code template gets the tracking ID wherever "{0}" appears,
 * or is empty when no ID is set.
 */
using Mimerex.API.Common;

namespace Mimerex.WebApp.Models
{
    public class GoogleAnalyticsModel
    {
        protected static GoogleAnalyticsModel _instance;
        public static GoogleAnalyticsModel GetInstance()
        {
            if (_instance == null)
                _instance = new GoogleAnalyticsModel();
            return _instance;
        }

        private GoogleAnalyticsModel()
        {
        }

        public string GetTrackingCode()
        {
            // With no tracking ID the template is skipped entirely, so no snippet is rendered even
            // if the template itself is filled in.
            if (string.IsNullOrEmpty(DbProperty.WebApp_GA_TrackingID))
                return "";

            return DbProperty.WebApp_GA_TrackingCode.Replace("{0}", DbProperty.WebApp_GA_TrackingID);
        }

        public string GetTrackingID()
        {
            return DbProperty.WebApp_GA_TrackingID ?? "";
        }
    }
}
