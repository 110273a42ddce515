/*
 * Converts AM settings between database entities, internal models and the admin view models using
 * Mapperly, which generates the bodies of the partial methods from the attributes. Detection
 * schedules get custom converters: times entered as local strings are stored as fractional UTC
 * hours, and excluded days are stored as an int. The asset assignment and asset check settings are
 * mapped by hand, including turning nullable template ids into strings for select lists and back.
 */
using Mimerex.WebApp.ViewModels.Admin.SettingsAM;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Admin.SettingsAM;
using Mimerex.WebApp.Infrastructure;
using Microsoft.AspNetCore.Mvc.Rendering;
using Riok.Mapperly.Abstractions;

namespace Mimerex.WebApp.Mappers.AM
{
    [Mapper]
    internal static partial class SettingsAMMapper
    {
        /// <summary>
        /// Creates an empty target and lets the generated in-place mapping fill it, so the Id-to-id
        /// rename is declared once on ApplyToSccmConnection.
        /// </summary>
        public static SccmConnection ToSccmConnection(this EditSccmConnectionViewModel source)
        {
            var target = new SccmConnection();
            ApplyToSccmConnection(source, target);
            return target;
        }

        /// <summary>
        /// The void signature with a target parameter makes Mapperly generate a mapping that writes
        /// into an existing object instead of creating one.
        /// </summary>
        [MapProperty(nameof(EditSccmConnectionViewModel.Id), nameof(SccmConnection.id))]
        private static partial void ApplyToSccmConnection(this EditSccmConnectionViewModel source, SccmConnection target);

        [MapProperty(nameof(SccmConnection.id), nameof(EditSccmConnectionViewModel.Id))]
        public static partial EditSccmConnectionViewModel? ToEditSccmConnectionViewModel(this SccmConnection? source);

        public static partial SccmConnectionModel? ToSccmConnectionModel(this SccmConnection? source);

        public static partial SwLibModel? ToSwLibModel(this SwLibViewModel? source);

        public static partial SwLibViewModel? ToSwLibViewModel(this SwLibModel? source);

        /// <summary>
        /// Schedule times arrive as strings and are stored as UTC hours; excluded days go through
        /// DaysToInt. The reverse mapping below uses the inverse helpers.
        /// </summary>
        [MapProperty(nameof(DetectionViewModel.SchedEvalTimeFromString), nameof(DetectionModel.SchedEvalTimeFrom), Use = nameof(GetUTCHourFromString))]
        [MapProperty(nameof(DetectionViewModel.SchedEvalTimeToString), nameof(DetectionModel.SchedEvalTimeTo), Use = nameof(GetUTCHourFromString))]
        [MapProperty(nameof(DetectionViewModel.ScheduleEvalDaysExc), nameof(DetectionModel.SchedEvalDayExc), Use = nameof(DaysToInt))]
        public static partial DetectionModel? ToDetectionModel(this DetectionViewModel? source);

        [MapProperty(nameof(DetectionModel.SchedEvalTimeFrom), nameof(DetectionViewModel.SchedEvalTimeFromString), Use = nameof(GetStringLocalDateFromUTCHour))]
        [MapProperty(nameof(DetectionModel.SchedEvalTimeTo), nameof(DetectionViewModel.SchedEvalTimeToString), Use = nameof(GetStringLocalDateFromUTCHour))]
        [MapProperty(nameof(DetectionModel.SchedEvalDayExc), nameof(DetectionViewModel.ScheduleEvalDaysExc), Use = nameof(IntToDays))]
        public static partial DetectionViewModel? ToDetectionViewModel(this DetectionModel? source);

        /// <summary>
        /// An empty or null string gives 0. Otherwise the parsed time of day is placed on a fixed
        /// date, converted from the current person's local time to UTC, and returned as fractional
        /// hours. For example, "14:30" for a person two hours ahead of UTC becomes 12:30, which
        /// gives 12.5. The date part is dropped, so 01:00 at the same offset gives 23.0.
        /// </summary>
        private static double GetUTCHourFromString(string timeString)
        {
            if (string.IsNullOrEmpty(timeString))
                return 0;

            // DateTime.Parse uses the current culture and throws on text it cannot parse.
            var ts = DateTime.Parse(timeString).TimeOfDay;
            // A constant date keeps the conversion independent of today's date; only the time of
            // day is used afterward.
            var localTimeOfDay = new DateTime(2010, 10, 10, ts.Hours, ts.Minutes, ts.Seconds);
            var t = PersonPrincipal.CurrentPerson.ConvertLocalDateToUtc(localTimeOfDay);
            return t.Hour + t.Minute / 60.0 + t.Second / 60.0 / 60.0;
        }

        private static string GetStringLocalDateFromUTCHour(double utcHours)
        {
            // TimeSpan.Hours drops whole days, so a value of 24 or more wraps around. For example,
            // 12.5 becomes 12:30:00.
            var t = TimeSpan.FromHours(utcHours);
            var utcDate = new DateTime(2010, 10, 10, t.Hours, t.Minutes, t.Seconds);
            var localTime = PersonPrincipal.CurrentPerson.ConvertUtcDateToLocal(utcDate);
            // "t" is the culture's short time pattern, which is the same culture DateTime.Parse
            // reads when the value is saved again.
            return localTime.ToString("t");
        }

        private static int? DaysToInt(ScheduleDays? days)
        {
            // A null value stays null instead of being converted to 0.
            return days?.DaysToInt();
        }

        private static ScheduleDays? IntToDays(int? value)
        {
            // A null stored value is treated as 0 before conversion.
            return ScheduleDays.IntToDays(value ?? 0);
        }

        public static AssetAssignmentSettingsViewModel ToAssetAssignmentSettingsViewModel(this Mimerex.API.Common.Model.Database.AssetAssignmentSettings src)
        {
            // The nested initializers have no new, so they set properties on the UserConfirm and
            // AutoSend objects the view model already holds. Those objects must be non-null after
            // construction. Null template ids stay null instead of becoming text.
            var model = new AssetAssignmentSettingsViewModel
            {
                UserConfirm =
                {
                    UserConfirm = src.RequireReceptionConfirmation,
                    NotificationSubject = src.ReceptionConfirmationSubject,
                    NotificationText = src.ReceptionConfirmationText,
                    GeneratePdf = src.GeneratePdfByConfirmation,
                    PrintReportTemplate = src.ConfirmationPrintReportTemplateId?.ToString()
                },
                AutoSend =
                {
                    AutoSend = src.SendNotificationOfReturnedAsset,
                    NotificationSubject = src.NotificationOfReturnedAssetSubject,
                    NotificationText = src.NotificationOfReturnedAssetText,
                    PrintReportTemplate = src.NotificationOfReturnedAssetPrintReportTemplateId?.ToString()
                }
            };
            return model;
        }

        public static Mimerex.API.Common.Model.Database.AssetAssignmentSettings ToAssetAssignmentSettings(this AssetAssignmentSettingsViewModel src)
        {
            // A template id that is empty or not numeric becomes null rather than failing. For
            // example, "12" gives 12 and "" gives null.
            return new Mimerex.API.Common.Model.Database.AssetAssignmentSettings
            {
                RequireReceptionConfirmation = src.UserConfirm.UserConfirm,
                ReceptionConfirmationSubject = src.UserConfirm.NotificationSubject,
                ReceptionConfirmationText = src.UserConfirm.NotificationText,
                GeneratePdfByConfirmation = src.UserConfirm.GeneratePdf,
                ConfirmationPrintReportTemplateId = int.TryParse(src.UserConfirm.PrintReportTemplate, out var confirmationTemplateId) ? confirmationTemplateId : null,
                SendNotificationOfReturnedAsset = src.AutoSend.AutoSend,
                NotificationOfReturnedAssetSubject = src.AutoSend.NotificationSubject,
                NotificationOfReturnedAssetText = src.AutoSend.NotificationText,
                NotificationOfReturnedAssetPrintReportTemplateId = int.TryParse(src.AutoSend.PrintReportTemplate, out var returnedAssetTemplateId) ? returnedAssetTemplateId : null
            };
        }

        public static IEnumerable<SelectListItem> ToPrintReportTemplateSelectList(this IEnumerable<Mimerex.API.Common.Model.Database.PrintReportTemplate>? source)
        {
            // A null source gives an empty sequence. Each item uses the template id as its value
            // and the name as its display text.
            return source?.Select(s => new SelectListItem { Value = s.id.ToString(), Text = s.Name })
                ?? Enumerable.Empty<SelectListItem>();
        }

        /// <summary>
        /// Copies the four asset check fields to the model; ToAssetCheckSettings below is its exact
        /// inverse.
        /// </summary>
        public static Models.AssetCheckSettingsModel ToAssetCheckSettingsModel(this Mimerex.API.Common.Model.Database.AssetCheckSettings src)
        {
            return new Models.AssetCheckSettingsModel
            {
                AssetCheckResponsible = src.AssetConfirmationByResponsibleUsers,
                AutomaticSendPending = src.SendNotificationForConfirmation,
                Subject = src.ConfirmationNotificationSubject,
                NotificationText = src.ConfirmationNotificationText
            };
        }

        public static Mimerex.API.Common.Model.Database.AssetCheckSettings ToAssetCheckSettings(this Models.AssetCheckSettingsModel src)
        {
            return new Mimerex.API.Common.Model.Database.AssetCheckSettings
            {
                AssetConfirmationByResponsibleUsers = src.AssetCheckResponsible,
                SendNotificationForConfirmation = src.AutomaticSendPending,
                ConfirmationNotificationSubject = src.Subject,
                ConfirmationNotificationText = src.NotificationText
            };
        }
    }
}
