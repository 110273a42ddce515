/*
 * Lets the user pick several active users or computers from the object tree. The choice depends on
 * Purpose, which controls both the declared columns and the SQL the nested select response builds.
 * The profile name gets the purpose appended, so each purpose keeps its own saved state. Objects
 * already in the license history of ExcludeLicenseId can be left out, and when node rights are in
 * use a non-administrator sees only objects they can read. Purpose and ExcludeLicenseId travel
 * through the additional parameters written in OnInitialSelect and are parsed back by the
 * dictionary constructor.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Models.Objects;
using Mimerex.WebApp.Resources;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using HeaderFlags = Mimerex.WebApp.Models.Grid.ColumnDefinition.EGridListHeaderDataFlag;

namespace Mimerex.WebApp.Models.Groups
{
    public class ObjectsSelectionGrid : WebGrid
    {
        public const string PROFILE_NAME = "ObjectSelectionGrid_";

        public enum ColumnIds
        {
            Kind,
            Name,
            ParentObject,
            InventoryNumber,
            SerialNumber,
            CostCenter,
            Department,
            WorkPosition,
            Office,
            Organization,
            PersonalNumber,
            Path
        }

        public class ObjectsSeletionsSelectResponse : SelectCallbackResponse
        {
            public ObjectsSeletionsSelectResponse(ObjectsSelectionGrid grid) : base(grid)
            {
            }

            public ObjectsSeletionsSelectResponse(CallbackModel model, ObjectsSelectionGrid grid) : base(model, grid)
            {
            }

            #region Protected/Private methods

            protected override void FormatQuery()
            {
                // Only the Users and Computers purposes assign a query here.
                var purpose = ((ObjectsSelectionGrid)_grid).Purpose;
                var licenseId = ((ObjectsSelectionGrid)_grid).ExcludeLicenseId;
                if (purpose == ObjectsSelectionTablePurpose.Users)
                {
                    _query = GetUsersQuery();
                }
                if (purpose == ObjectsSelectionTablePurpose.Computers)
                {
                    _query = GetComputerQuery();
                }
                
                // @licenseId is added only when ExcludeLicenseId has a value, which is exactly
                // when ExcludeLicenseCondtion emits the condition that uses it.
                if (licenseId.HasValue)
                {
                    _whereParameters.Add("licenseId", licenseId.Value, DbType.Int32);
                }
            }

            private string GetUsersQuery()
            {
                // Rights() is inserted between the NodeCust join and the where clause. The
                // exclusion condition comes after IsActive = 1 because it starts with its own "
                // and".
                return $@"
select 
	 nc.intNodeId ObjectId,
	 nc.txtName Name,
	 nc.lintIconId IconId,
	 prop.UserName UserName,
	 prop.CostCenter CostCenter,
	 prop.Department Department,
	 prop.Position WorkPosition,
	 prop.Office Office,
	 prop.Company Organization,
	 prop.PersonalNumber PersonalNumber,
	 nc.txtPath Path
from vNodeClass nc
join NodeCust prop on nc.intNodeId = prop.NodeId
    {Rights()}
where nc.lintClassId=7 and nc.IsActive = 1 {ExcludeLicenseCondtion(((ObjectsSelectionGrid)_grid).ExcludeLicenseId)}";
            }

            private string GetComputerQuery()
            {
                // The parent node uses a left join, so a computer with no parent is still listed,
                // with a null ParentObject.
                return @"
    select
	    nc.intNodeId ObjectId,
	    nc.txtName Name,
		nc.txtPath Path,
		nc.lintIconId IconId,
		nc.txtClass Kind,
		NP.txtName ParentObject,
		prop.CostCenter CostCenter,
		prop.InventoryNumber InventoryNumber,
		prop.SerialNumber SerialNumber,
		prop.NumberOfPhysicalCpuCores NumberOfCores
    from vNodeClass nc
		join NodeCust prop on nc.intNodeId = prop.NodeId
	    " + Rights() + @"
		left join tblNode NP on NP.intNodeId = nc.lintParentId
    where nc.bComputer = 1 and nc.IsActive = 1 " + ExcludeLicenseCondtion(((ObjectsSelectionGrid)_grid).ExcludeLicenseId) + @"";
            }

            private string Rights()
            {
                var currentPersonIsAdmin = PersonPrincipal.CurrentPerson.IsAMAdmin();
                var isUsingNodeRigths = tPerson.UsingNodeRights();
                // For example, an administrator always gets an empty string, so there is no rights
                // filtering. A non-administrator gets the read-rights join only when node rights
                // are in use; otherwise the result is unfiltered as well.
                if (!currentPersonIsAdmin && isUsingNodeRigths)
                {
                    _whereParameters.Add("personId", PersonPrincipal.CurrentPersonId, DbType.Int32);

                    return "join vPersonNodeRight_Read nr on nr.liNodeId=nc.intNodeId and nr.liPersonId=@personId";
                }

                return string.Empty;
            }

            private string ExcludeLicenseCondtion(int? licenseId)
            {
                if (!licenseId.HasValue)
                {
                    return "";
                }

                // ISNULL maps null NodeId values to 0. In SQL, NOT IN over a list that contains a
                // null would match no row at all, which would empty the grid.
                return " and nc.intNodeId not in (select distinct ISNULL(NodeId, 0) from tblLicHistItem where lintLicHistId = @licenseId)";
            }

            #endregion
        }

        #region constructors

        /// <summary>
        /// A "purpose" entry is required, and int.Parse throws if it is missing or not numeric. The
        /// cast to the enum does not check the range. ExcludeLicenseId is set only after the
        /// chained constructor has already declared columns and loaded state; this is harmless
        /// because DeclareColumns does not read it. An unparsable "excludeLicenseId" is ignored.
        /// </summary>
        public ObjectsSelectionGrid(Dictionary<string, string> additionalData) : this((ObjectsSelectionTablePurpose)int.Parse(additionalData["purpose"].ToString()), null)
        {
            if (additionalData.ContainsKey("excludeLicenseId") && int.TryParse(additionalData["excludeLicenseId"].ToString(), out int licenseId))
            {
                ExcludeLicenseId = licenseId;
            }
        }

        /// <summary>
        /// Selection grid for users or computers
        /// </summary>
        /// <param name="excludeLicenseId">Id of license whose already assigned objects are not shown</param>
        public ObjectsSelectionGrid(ObjectsSelectionTablePurpose purpose, int? excludeLicenseId = null) : base(PROFILE_NAME + purpose.ToString())
        {
            // Purpose has to be set before DeclareColumns, because DeclareColumns branches on it.
            Purpose = purpose;
            if (excludeLicenseId.HasValue)
            {
                ExcludeLicenseId = excludeLicenseId;
            }
            DeclareColumns();
            LoadState();
            // Set after LoadState, so whatever state was loaded, the grid allows multiple
            // selection.
            Mode = SelectMode.Multi;
        }

        #endregion

        #region properties

        public ObjectsSelectionTablePurpose Purpose { get; set; } // box computer or user to select

        public int? ExcludeLicenseId { get; set; }

        #endregion

        #region Public methods

        public override bool EmptyInitialSelect()
        {
            return true;
        }

        public override string GetInitialProfileValue()
        {
            if (Purpose == ObjectsSelectionTablePurpose.Computers)
            {
                return Localization.ObjectsSelectionGrid_Computers_StateString;
            }
            else if (Purpose == ObjectsSelectionTablePurpose.Users)
            {
                return Localization.ObjectsSelectionGrid_Users_StateString;
            }
            // Any purpose other than Computers or Users gets an empty initial profile.
            return string.Empty;
        }

        public override void OnInitialSelect(SelectCallbackResponse response)
        {
            // Stored as the numeric enum value so the dictionary constructor can parse it back
            // with int.Parse.
            response.AdditionalParameters["purpose"] = ((int)Purpose).ToString();
            if (ExcludeLicenseId.HasValue)
            {
                response.AdditionalParameters["excludeLicenseId"] = ExcludeLicenseId.Value.ToString();
            }
        }

        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            if (model == null)
            {
                return new ObjectsSeletionsSelectResponse(this);
            }
            return new ObjectsSeletionsSelectResponse(model, this);
        }

        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            // Kind is selected only by the computer query. The cell gets the class text, an icon
            // URL built from the row's IconId only when the text is non-empty, and isGrayedOut set
            // to false.
            if (dbColumn == ColumnIds.Kind.ToString())
            {
                Dictionary<string, object> retData = new Dictionary<string, object>();
                var assetKindText = rowData[ColumnIds.Kind.ToString()].ToString();
                retData.Add("text", assetKindText);
                if (!string.IsNullOrEmpty(assetKindText))
                {
                    retData.Add("iconPath", UrlHelper.DefaultAction("Icon", "Object", new { id = (int?)rowData["IconId"], size = CacheParams.ObjectIcons.Value }));
                }
                retData.Add("isGrayedOut", false);
                return retData;
            }
            return base.CustomViewParameters(dbColumn, rowData);
        }

        public override void DeclareColumns()
        {
            // The ColumnIds names must match the aliases in GetComputerQuery or GetUsersQuery for
            // the same purpose. NumberOfCores is an extra value taken from the computer query.
            if (Purpose == ObjectsSelectionTablePurpose.Computers)
            {
                this.AddDbColumn(Localization.Type, ColumnIds.Kind, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/AssetKindCell.cshtml", HeaderFlags.gccfSortable | HeaderFlags.gccfAlignLeft);
                this.AddDbColumn(Localization.ParentNodeName, ColumnIds.ParentObject, SqlDbType.NVarChar, null, HeaderFlags.gccfSortable | HeaderFlags.gccfAlignLeft);
                this.AddDbColumn(Localization.AssetNumber, ColumnIds.InventoryNumber, SqlDbType.NVarChar, null, HeaderFlags.gccfSortable | HeaderFlags.gccfAlignLeft);
                this.AddDbColumn(Localization.SerialNumber, ColumnIds.SerialNumber, SqlDbType.NVarChar, null, HeaderFlags.gccfSortable | HeaderFlags.gccfAlignLeft);
                AddDataColumn("NumberOfCores", false);

            }

            if (Purpose == ObjectsSelectionTablePurpose.Users)
            {
                this.AddDbColumn(Localization.Department, ColumnIds.Department, SqlDbType.NVarChar, null, HeaderFlags.gccfSortable | HeaderFlags.gccfAlignLeft);
                this.AddDbColumn(Localization.WorkPosition, ColumnIds.WorkPosition, SqlDbType.NVarChar, null, HeaderFlags.gccfSortable | HeaderFlags.gccfAlignLeft);
                this.AddDbColumn(Localization.Office, ColumnIds.Office, SqlDbType.NVarChar, null, HeaderFlags.gccfSortable | HeaderFlags.gccfAlignLeft);
                this.AddDbColumn(Localization.Organization, ColumnIds.Organization, SqlDbType.NVarChar, null, HeaderFlags.gccfSortable | HeaderFlags.gccfAlignLeft);
                this.AddDbColumn(Localization.PersonalNumber, ColumnIds.PersonalNumber, SqlDbType.NVarChar, null, HeaderFlags.gccfSortable | HeaderFlags.gccfAlignLeft);
            }

            // These three columns exist in both queries, so they are declared for every purpose.
            this.AddDbColumn(Localization.NodeName, ColumnIds.Name, SqlDbType.NVarChar, null, HeaderFlags.gccfSortable | HeaderFlags.gccfAlignLeft);
            this.AddDbColumn(Localization.CostCenter, ColumnIds.CostCenter, SqlDbType.NVarChar, null, HeaderFlags.gccfSortable | HeaderFlags.gccfAlignLeft);
            this.AddDbColumn(Localization.NodePath2, ColumnIds.Path, SqlDbType.NVarChar, null, HeaderFlags.gccfSortable | HeaderFlags.gccfAlignLeft);

            AddDataColumn("ObjectId");
            AddDataColumn("Path", false);
            AddDataColumn("Name", false);
            AddDataColumn("IconId", false);
        }

        public override string DefaultSortExpression()
        {
            // Name is an alias in both queries, so this default works for either purpose.
            return "Name ASC";
        }

        #endregion
    }
}
