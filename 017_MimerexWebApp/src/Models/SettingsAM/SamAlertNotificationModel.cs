/*
 * Holds the rule id, subject and body of a SAM alert notification, and lists the placeholder names
 * that its message can use.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;

namespace Mimerex.WebApp.Models.SettingsAM
{
    public class SamAlertNotificationModel
    {
        public int RuleId { get; set; }
        public string Subject { get; set; }
        public string TextBody { get; set; }

        public SamAlertNotificationModel() 
        {
            this.RuleId = 0;
            this.Subject = string.Empty;
            this.TextBody = string.Empty;
        }

        /// <summary>
        /// Returns a new list of the same nine names on every call, each passed through Wrap, no
        /// matter what RuleId, Subject or TextBody contain.
        /// </summary>
        public List<string> GetMessageVariables()
        {
            var result = new List<string>
            {
                "Alert1SentDate".Wrap(),
                "Alert2SentDate".Wrap(),
                "Alert3SentDate".Wrap(),
                "AlertNo".Wrap(),
                "ComputerProductTable".Wrap(),
                "ComputerSwManager".Wrap(),
                "ComputerSwManagersManager".Wrap(),
                "DetectPeriod".Wrap(),
                "MyAssetURL".Wrap(),
            };

            return result;
        }
    }
}
