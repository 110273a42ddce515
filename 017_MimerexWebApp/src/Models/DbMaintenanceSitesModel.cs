/*
 * Builds the three database maintenance tiles: update report views, optimize performance and
 * repair database. Each tile starts its job through a client-side script instead of an action and
 * controller. The constructor calls the three builders in a required order. The first builder
 * creates the list, and the other two append to it. The optimize and repair tiles also show the
 * status of the last run, read from stored database properties.
 */
using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Resources;
using System;
using System.Collections.Generic;

namespace Mimerex.WebApp.Models
{
    public class DbMaintenanceSitesModel : SettingsSitesModel
    {
        public DbMaintenanceSitesModel()
        {
            // This call must come first because it creates the SettingsSites list. If it ran
            // later, it would replace the list and drop the tiles already added.
            AddUpdateReportViews();
            AddOptimizePerformance();
            AddDatabaseRepair();
        }

        private void AddUpdateReportViews()
        {
            SettingsSites = new List<SettingsSite>();

            // The localized text must contain a {0} placeholder, which String.Format fills with
            // the help URL. The action and controller are empty, and the last argument is the
            // script the tile runs.
            var updateReportViews = new SettingsSite(Localization.UpdateReportViews, "", "", String.Format(Localization.UpdateReportViewsExtended, Help.GetUrl("admin-guide/customization/mimerex-database/report-views")), "DoWork(AppBase+\"DbMaintenance/UpdateReportViews/\", '" + Localization.UpdateReportViews + "', true, false);");
            SettingsSites.Add(updateReportViews);
        }

        private void AddOptimizePerformance()
        {
            var lastRequestCreated = DbProperty.DbOptimization_LastRequestCreated;
            var lastRequestFinished = DbProperty.DbOptimization_LastRequestFinished;
            var lastMessage = string.Empty;

            // A pending request takes precedence over a finished one. When the created time is
            // set, the tile shows "running from" and ignores the finished time and any error. When
            // both are null, no status text is shown.
            if (lastRequestCreated != null)
            {
                // The stored times are in UTC and are converted to the user's local time in the
                // "G" format, which is the general date with long time.
                lastMessage = Localization.CurrentlyRunningFrom + " " + PersonPrincipal.CurrentPerson.ConvertUtcDateToLocal(lastRequestCreated.Value, "G") + ".";
            }
            else if (lastRequestFinished != null)
            {
                lastMessage = Localization.LastFinished + " " + PersonPrincipal.CurrentPerson.ConvertUtcDateToLocal(lastRequestFinished.Value, "G");

                var lastErrorMessage = DbProperty.DbOptimization_LastErrorMessage;
                // The error text is appended only after a finished run. A null or empty error adds
                // nothing.
                if (!string.IsNullOrEmpty(lastErrorMessage))
                {
                    lastMessage += $" ({Localization.Error}: {lastErrorMessage})";
                }
            }

            // The description is HTML built from three paragraphs, with the status text following
            // the last paragraph as plain text.
            var optimize = new SettingsSite(Localization.OptimizePerformance, "", "",
                $"<p>{Localization.OptimizePerformanceExtended1}</p>" +
                $"<p>{Localization.OptimizePerformanceExtended2}</p>" +
                $"<p>{Localization.OptimizePerformanceExtended3}</p>" +
                $"{lastMessage}",
                "DoWork(AppBase+\"DbMaintenance/OptimizePerformance/\", '" + Localization.OptimizePerformance + "', false, true);");
            SettingsSites.Add(optimize);
        }

        private void AddDatabaseRepair()
        {

            // The status logic mirrors AddOptimizePerformance but reads the DbRepair properties
            // instead.
            var lastRequestCreated = DbProperty.DbRepair_LastRequestCreated;
            var lastRequestFinished = DbProperty.DbRepair_LastRequestFinished;
            var lastMessage = string.Empty;

            if (lastRequestCreated != null)
            {
                lastMessage = Localization.CurrentlyRunningFrom + " " + PersonPrincipal.CurrentPerson.ConvertUtcDateToLocal(lastRequestCreated.Value, "G") + ".";
            }
            else if (lastRequestFinished != null)
            {
                lastMessage = Localization.LastFinished + " " + PersonPrincipal.CurrentPerson.ConvertUtcDateToLocal(lastRequestFinished.Value, "G");

                var lastErrorMessage = DbProperty.DbRepair_LastErrorMessage;
                if (!string.IsNullOrEmpty(lastErrorMessage))
                {
                    lastMessage += $" ({Localization.Error}: {lastErrorMessage})";
                }
            }

            // This description reuses the second optimize paragraph after its own repair
            // paragraph.
            var optimize = new SettingsSite(Localization.RepairDatabase, "", "",
                $"<p>{Localization.RepairDatabaseExtended}</p>" +
                $"<p>{Localization.OptimizePerformanceExtended2}</p>" +
                $"{lastMessage}",
                "DoWork(AppBase+\"DbMaintenance/DbRepair/\", '" + Localization.RepairDatabase + "', false, true);");
            SettingsSites.Add(optimize);
        }
    }
}
