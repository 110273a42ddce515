/*
 * Holds the general service desk settings kept as DbProperty values: the default submission method
 * and the default HTML font style. Get and Save copy these two values between the model and
 * DbProperty. AllTypes builds the submission method dropdown, and IsUserPresenceMissingRights
 * checks the roles assigned to the users presence application.
 */
using Mimerex.API.Common;
using Mimerex.API.Context;
using Mimerex.API.Internal;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Resources;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Mimerex.WebApp.Models.SettingsSD
{
    public class SettingsSDGeneralModel
    {
        public int SubmissionMethod { get; set; }
        public string DefaultHtmlFontStyle { get; set; }
        public bool DisableShowUsersPresence { get; set; }

        public static SettingsSDGeneralModel Get()
        {
            SettingsSDGeneralModel settingsSDGeneral = new SettingsSDGeneralModel() { SubmissionMethod = DbProperty.ServiceDesk_SubmissionMethod , DefaultHtmlFontStyle = DbProperty.ServiceDesk_HtmlStyle};
            return settingsSDGeneral;
        }

        /// <summary>
        /// Rebuilt on each read, with an item selected when its value equals SubmissionMethod, so 4
        /// selects Letter. The -1 empty item is never selected, and a stored value outside the
        /// list, such as 7, selects nothing.
        /// </summary>
        public IEnumerable<SelectListItem> AllTypes
        {
            get
            {
                var types = new List<SelectListItem> {
                new SelectListItem {Selected = false, Value = "-1", Text = Localization.EmptyValue},
                new SelectListItem {Selected = SubmissionMethod == 2, Value = "2", Text = Localization.PhoneCall},
                new SelectListItem {Selected = SubmissionMethod == 3, Value = "3", Text = Localization.Meeting},
                new SelectListItem {Selected = SubmissionMethod == 4, Value = "4", Text = Localization.Letter},
                new SelectListItem {Selected = SubmissionMethod == 5, Value = "5", Text = Localization.VoiceMessage},
                new SelectListItem {Selected = SubmissionMethod == 6, Value = "6", Text = Localization.WrittenMessage},
                new SelectListItem {Selected = SubmissionMethod == 8, Value = "8", Text = Localization.Note},
                new SelectListItem {Selected = SubmissionMethod == 10, Value = "10", Text = Localization.Other},
                };
                return types;
            }
        }

        /// <summary>
        /// Returns true whenever the DbProperty writes did not throw.
        /// </summary>
        public static bool Save(SettingsSDGeneralModel model)
        {
            DbProperty.ServiceDesk_SubmissionMethod = model.SubmissionMethod;
            DbProperty.ServiceDesk_HtmlStyle = model.DefaultHtmlFontStyle;
            return true;
        }
        /// <summary>
        /// Passes null as the second argument and reports missing rights when the one required role
        /// id is not among those assigned to the users presence application.
        /// </summary>
        public bool IsUserPresenceMissingRights()
        {
            var rights = ApplicationToken.GetAssignedApplicationRoleIds(IWebServiceAuthenticationProvider.ApplicationType.UsersPresence, null);
            return !rights.Contains("a70e0c2d-e793-494c-94c4-118fa0a67f42");
        }
    }
}
