/*
 * Form model for creating or editing a data query. GetById loads a record through the service and
 * maps it to a new instance, and ToDbModel maps this instance back to a DataQuery. LoadDefaults
 * fills the name, description, SQL and hidden flag from one of a fixed set of example queries
 * chosen by class name.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Mappers.Common;
using Mimerex.WebApp.Models.Admin.DataQueries;
using Mimerex.WebApp.Models.Admin.DataQueries.Examples;
using static Mimerex.WebApp.Models.GroupMembers;
using Mimerex.WebApp.Service.Common.Interfaces;
using System;

namespace Mimerex.WebApp.ViewModels.Admin
{
    public class EditDataQueryViewModel
    {
        public int? Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Hidden { get; set; }
        public bool ShowItemsInTotal { get; set; }
        public bool IsPopup { get; set; }
        public string SqlQuery { get; set; }
        private IDataQueryService dataQueryService = DIContainerAccessor.Get<IDataQueryService>();

        /// <summary>
        /// Returns a new model and leaves this instance untouched, so callers must use the return
        /// value.
        /// </summary>
        public EditDataQueryViewModel GetById(int id)
        {
            DataQuery dataQuery = dataQueryService.GetById(id);

            return DataQueryMapper.ToEditDataQueryViewModel(dataQuery);
        }

        public DataQuery ToDbModel()
        {
            return DataQueryMapper.ToDataQuery(this);
        }

        public void LoadDefaults(string example)
        {
            // A null or empty example means none was requested, and the fields are left as they
            // are.
            if (String.IsNullOrEmpty(example))
                return;   

            DataQuery exampleModel = null;

            // Matching uses nameof, so the accepted string is the example class's exact name, for
            // example "SigninLogExample"; renaming a class changes the accepted value.
            switch (example)
            {
                case nameof(SigninLogExample):
                    exampleModel = new SigninLogExample();
                    break;
                case nameof(SecurityChangeLogExample):
                    exampleModel = new SecurityChangeLogExample();
                    break;
                case nameof(DiagnosticsLogExample):
                    exampleModel = new DiagnosticsLogExample();
                    break;
                case nameof(ApplicationPerformanceExample):
                    exampleModel = new ApplicationPerformanceExample();
                    break;
                case nameof(ObjectLogExample):
                    exampleModel = new ObjectLogExample();
                    break;
                case nameof(SWScanDetailsExample):
                    exampleModel = new SWScanDetailsExample();
                    break;
                case nameof(HWScanDetailsExample):
                    exampleModel = new HWScanDetailsExample();
                    break;
                case nameof(RiskManagementThreatsExample):
                    exampleModel = new RiskManagementThreatsExample();
                    break;
                case nameof(RiskManagementVulnerabilitiesExample):
                    exampleModel = new RiskManagementVulnerabilitiesExample();
                    break;
                default:
                    // Any other name throws ArgumentException rather than being ignored, and no
                    // field is changed.
                    throw new ArgumentException($"Invalid example data query name: {example}.");
            }

            // Id, ShowItemsInTotal and IsPopup are not taken from the example and keep their
            // current values.
            Name = exampleModel.Name;
            Description = exampleModel.Description;
            SqlQuery = exampleModel.SqlQuery;
            Hidden = exampleModel.Hidden;
        }
    }
}
