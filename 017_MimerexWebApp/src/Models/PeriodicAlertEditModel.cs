/*
 * Backs the periodic-alert edit form by putting required-field validation attributes over the
 * inherited alert properties. It can fill defaults or copy one of three example alerts into a new
 * model, load an existing alert together with its period name, and save the model back. GetById
 * and CreateOrUpdate each open their own connection scope. CreateOrUpdate wraps its work in a
 * transaction and either updates the stored row matching id or inserts a new enabled row and
 * writes the generated id back onto the model. The start date moves between the form and the alert
 * through CustomStartDate, which is converted to and from StartDate.
 */
using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.PeriodicAlerts;
using Mimerex.WebApp.Models.PeriodicAlerts.Examples;
using Dapper;
using Dapper.Contrib.Extensions;
using System;
using System.ComponentModel.DataAnnotations;

namespace Mimerex.WebApp.Models
{
    public class PeriodicAlertEditModel : PeriodicAlert
    {
        [Required]
        public override string Name { get => base.Name; set => base.Name = value; }

        [Required]
        public override string SqlQuery { get => base.SqlQuery; set => base.SqlQuery = value; }

        [Required]
        public CustomDateTimeModel CustomStartDate { get; set; }

        /// <summary>
        /// Read-only and derived from DbProperty.AnalysisEnabled; GetById uses it to force
        /// RunOverAnalyticalDatabase to false when it is off.
        /// </summary>
        public bool AnaliticalDatabaseEnabled => DbProperty.AnalysisEnabled;

        public PeriodicAlertEditModel() : base() { }

        public void LoadDefaults(string example)
        {
            // A null example means a blank new alert: period id 1 and a start date of the current
            // UTC time, with the time part shown.
            if (example == null)
            {
                PeriodicAlertPeriodId = 1;
                CustomStartDate = new CustomDateTimeModel(DateTime.UtcNow, showOnlyDate: false);
            }
            else
            {
                // The example name must match one of the three example class names exactly, or
                // ArgumentException is thrown. Only name, description, query and period are
                // copied, so CustomStartDate stays unset in this branch.
                PeriodicAlert alert = example switch
                {
                    nameof(DeviceWarantyExample) => new DeviceWarantyExample(),
                    nameof(LicenseValidityExample) => new LicenseValidityExample(),
                    nameof(ConfigurationAndOperationIssuesExample) => new ConfigurationAndOperationIssuesExample(),
                    _ => throw new ArgumentException($"Invalid example alert name: {example}.")
                };

                Name = alert.Name;
                Description = alert.Description;
                SqlQuery = alert.SqlQuery;
                PeriodicAlertPeriodId = alert.PeriodicAlertPeriodId;
            }
        }

        public static PeriodicAlertEditModel GetById(int id)
        {
            using (var connScope = ConnectionScope.Get())
            {
                // Selects every alert column plus the period name as PeriodName. Because the join
                // is inner, an alert whose period row is missing comes back as null.
                PeriodicAlertEditModel result = connScope.Connection.QueryFirstOrDefault<PeriodicAlertEditModel>(@"
                select PA.*, PAP.Name as PeriodName 
                from PeriodicAlert PA 
                join PeriodicAlertPeriod PAP on PA.PeriodicAlertPeriodId = PAP.id
                where PA.id = @id", new { id }, connScope.Transaction);

                if (result == null)
                    return null;

                // Wraps the stored StartDate so the form's date editor can show it with its time.
                result.CustomStartDate = new CustomDateTimeModel(result.StartDate, showOnlyDate: false);

                if (!result.AnaliticalDatabaseEnabled)
                    result.RunOverAnalyticalDatabase = false;

                return result;
            }
        }

        public void CreateOrUpdate()
        {
            using (var connScope = ConnectionScope.Get())
            {
                connScope.BeginTransaction();

                // An id of 0 means the model was never saved, so a row is inserted. A nonzero id
                // with no stored row updates nothing.
                if (id != 0)
                {
                    // The stored alert is reloaded and only the editable fields are copied onto
                    // it, so IsEnabled and any column not set below keep their database values.
                    var alert = PeriodicAlert.GetById(id);
                    if (alert != null)
                    {
                        alert.Name = this.Name;
                        alert.Description = this.Description;
                        alert.SqlQuery = this.SqlQuery;
                        alert.RunOverAnalyticalDatabase = this.RunOverAnalyticalDatabase;
                        alert.AttachCSV = this.AttachCSV;
                        alert.StartDate = this.CustomStartDate.Value.Value;
                        alert.PeriodicAlertPeriodId = this.PeriodicAlertPeriodId;
                        alert.LastModified = DateTime.UtcNow;

                        connScope.Connection.Update(alert, connScope.Transaction);
                    }
                }
                else
                {
                    // New alerts always start enabled.
                    PeriodicAlert alert = new PeriodicAlert()
                    {
                        Name = this.Name,
                        Description = this.Description,
                        SqlQuery = this.SqlQuery,
                        RunOverAnalyticalDatabase = this.RunOverAnalyticalDatabase,
                        AttachCSV = this.AttachCSV,
                        StartDate = this.CustomStartDate.Value.Value,
                        IsEnabled = true,
                        PeriodicAlertPeriodId = this.PeriodicAlertPeriodId,
                        LastModified = DateTime.UtcNow
                    };

                    connScope.Connection.Insert(alert, connScope.Transaction);
                    // Dapper.Contrib's Insert fills alert.id with the generated key, and copying
                    // it makes this model refer to the new row.
                    id = alert.id;
                }

                // Both branches commit here, including the case where no row was found to update.
                connScope.CommitTransaction();
            }
        }
    }
}
