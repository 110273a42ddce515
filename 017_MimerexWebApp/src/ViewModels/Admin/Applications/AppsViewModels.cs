/*
 * Holds three view models for application administration: a read-only detail view, an edit form
 * and a list page built around an ApplicationsGrid.
 */
using Mimerex.API.Common.Model;
using Mimerex.WebApp.Models.Admin.Applications;
using System.Collections.Generic;

namespace Mimerex.WebApp.ViewModels.Admin.Applications
{
    public class AppDetailViewModel
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool IsEnabled { get; set; }

        public bool IsCompilable { get; set; }

        public bool IsCertified { get; set; }

        public bool Warning { get; set; }

        /// <summary>
        /// Scripts has no initializer and is null until it is assigned. AdvancedSettings is
        /// declared nullable.
        /// </summary>
        public List<string> Scripts { get; set; }

        public List<AdvancedSetting>? AdvancedSettings { get; set; }

    }

    public class EditAppViewModel
    {
        public int? Id { get; set; }

        public System.Guid? UniqueId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool IsEnabled { get; set; }
    }

    public class ApplicationsViewModel
    {
        public ApplicationsGrid Grid { get; set; }


        /// <summary>
        /// The constructor creates the grid, so Grid is not null right after construction.
        /// </summary>
        public ApplicationsViewModel()
        {
            Grid = new ApplicationsGrid();
        }
    }
}
