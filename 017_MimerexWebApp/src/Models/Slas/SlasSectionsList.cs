/*
 * Multi-select list of services for assigning SLA rights, which can hide services that inherit
 * their SLA rights from another section. The public constructors take ShowServicesWithInheritance
 * either from an argument or from a callback's additional parameters. OnInitialSelect writes it
 * back out, and FormatQuery appends a filter when it is false.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using Mimerex.WebApp.Resources;
using System;
using System.Collections.Generic;
using System.Data;

namespace Mimerex.WebApp.Models.Slas
{
    [AccessAuthorize(Roles = "Administrator, SettingsManager, SectionAdmin, ContactManager")]
    public class SlasSectionsList : HdSectionList
    {
        public new const string PROFILE_NAME = "WebApp\\SlasSectionsList";
        /// <summary>
        /// Set by the public constructor and handed to the first select, so the callbacks of the
        /// same picker rebuild it with the same value.
        /// </summary>
        public Boolean ShowServicesWithInheritance { get; set; } = true;

        public override bool EmptyInitialSelect() { return true; }

        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            if (model == null) return new SlasSectionsListSelectResponse(this);
            else return new SlasSectionsListSelectResponse(model, this);
        }

        /// <summary>
        /// Unlike the default constructor, this one does not load saved state;
        /// ShowServicesWithInheritance comes from the parameters of the first select.
        /// </summary>
        public SlasSectionsList(Dictionary<String, String> additionalData) : base(PROFILE_NAME)
        {
            Mode = SelectMode.Multi;
            // The value must equal Boolean.TrueString exactly ("True", as bool.ToString writes
            // it); "true" or any other value gives false, and a missing key keeps the default
            // true.
            if (additionalData.TryGetValue("showServicesWithInheritance", out String show))
                ShowServicesWithInheritance = show == Boolean.TrueString;
            QueryAll = true;
            DeclareColumns();
            NoNextLoad = true;
        }
        /// <summary>
        /// The flag is assigned after LoadState, so the argument is what OnInitialSelect passes on.
        /// </summary>
        public SlasSectionsList(Boolean showServicesWithInheritance = true) : base(PROFILE_NAME)
        {
            Mode = SelectMode.Multi;
            QueryAll = true;
            DeclareColumns();
            NoNextLoad = true;
            LoadState();
            ShowServicesWithInheritance = showServicesWithInheritance;
        }
        /// <summary>
        /// These constructors for derived lists declare no columns, leave QueryAll unset and leave
        /// the flag at its default true, so the derived list must supply these.
        /// </summary>
        protected SlasSectionsList(String name): base(name)
        {
            Mode = SelectMode.Multi;
            NoNextLoad = true;
        }
        protected SlasSectionsList(Dictionary<String, String> additionalData, String name) : base(name)
        {
            Mode = SelectMode.Multi;
            NoNextLoad = true;
        }

        public override void DeclareColumns()
        {
            AddDbColumn(Localization.Service, ColumnIds.sHdSection, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/SectionCell.cshtml", EGridListHeaderDataFlag.gccfSortable);
            AddDbColumn(Localization.Description, ColumnIds.mHdSectionDesc, SqlDbType.NVarChar, flags: EGridListHeaderDataFlag.gccfSortable);
            // Hidden values that the section cell view needs to draw the service tile.
            AddDataColumn("iHdSectionId", true);
            AddDataColumn("dHdSectionRemoved");
            AddDataColumn("LibraryIconId");
            AddDataColumn("TileType");
            AddDataColumn("TileColor");
            AddDataColumn("TargetHdSectionId");
        }

        public override String GetInitialProfileValue() { return Localization.Admin_SlasSectionCheckList_StateString; }

        public override void OnInitialSelect(SelectCallbackResponse response)
        {
            // The base parameters come first; the flag is then added alongside them.
            base.OnInitialSelect(response);
            response.AdditionalParameters["showServicesWithInheritance"] = ShowServicesWithInheritance.ToString();
        }

        private enum ColumnIds
        {
            sIcon,
            sHdSection,
            mHdSectionDesc,
        };
        public class SlasSectionsListSelectResponse : SelectCallbackResponse
        {
            public SlasSectionsListSelectResponse(SlasSectionsList grid) : base(grid) { }
            public SlasSectionsListSelectResponse(CallbackModel model, SlasSectionsList grid) : base(model, grid) { }
            protected override void FormatQuery()
            {
                // Lists non-removed, non-shortcut sections with a tree-order sort value from
                // vSectionWithTreeOrder, null when the view has no row. With the flag false, the
                // trailing space lets the appended condition keep only sections whose
                // SlaRightsSectionId is their own id, i.e. those holding their own rights.
                _query = $@"
select hds.*, SWO.TreeSorting as sHdSectionSort
from tHdSection hds
left join vSectionWithTreeOrder SWO on SWO.iHdSectionId = hds.iHdSectionId
where hds.dHdSectionRemoved IS NULL and hds.TargetHdSectionId IS NULL " + (((SlasSectionsList)_grid).ShowServicesWithInheritance ? "" : "and hds.SlaRightsSectionId = hds.iHdSectionId");
            }
        }
    }
}
