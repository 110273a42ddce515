/*
 * Defines a multi-select grid of sections that the current person can work with, built on WebGrid.
 * A constructor reads an optional required-roles value and declares the visible and hidden
 * columns. The nested SelectResponse builds the SQL that fetches the rows, passing that role value
 * to the access function and binding the person, locale and removed-flag parameters. Before a row
 * is rendered, CustomViewParameters turns its raw tile color and icon id into display values and,
 * for the section-name column, packs them into a SectionTile for the cell view. OnInitialSelect
 * sends the role value back in the first response.
 */
using System.Collections.Generic;
using System.Data;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Models.Sections;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models
{
    public class HdSectionList : WebGrid
    {
        /// <summary>
        /// Profile key that the two public constructors pass to the base grid; derived grids supply
        /// their own name through the protected constructors.
        /// </summary>
        public const string PROFILE_NAME = @"Console\HdSectionListCtrl";
        /// <summary>
        /// Role value passed to ftHdSectionAccess in the query; it stays 0 when none is supplied.
        /// </summary>
        public int RequiredRolesForSection { get; set; }
        /// <summary>
        /// Asks the base grid to count every matching row, not only the current page.
        /// </summary>
        public override bool CountTotalItems => true;

        public HdSectionList(Dictionary<string, string> additionalData)
            : base(PROFILE_NAME)
        {
            ShowViews = false;
            Mode = SelectMode.Multi;
            // A missing key or a non-numeric value leaves 0; for example "3" gives 3 and "abc"
            // gives 0.
            RequiredRolesForSection = additionalData.ContainsKey("requiredRolesForSection") && int.TryParse(additionalData["requiredRolesForSection"], out int required) ? required : 0;
            QueryAll = true;
            DeclareColumns();
        }

        /// <summary>
        /// Same setup as the dictionary overload but without reading a role value, so
        /// RequiredRolesForSection stays 0.
        /// </summary>
        public HdSectionList()
            : base(PROFILE_NAME)
        {
            ShowViews = false;
            Mode = SelectMode.Multi;
            QueryAll = true;
            DeclareColumns();
        }

        /// <summary>
        /// Only the selection mode is set here; ShowViews, QueryAll and DeclareColumns are not
        /// applied, so a derived grid decides its own columns and view options.
        /// </summary>
        protected HdSectionList(string name)
            : base(name)
        {
            Mode = SelectMode.Multi;
        }

        protected HdSectionList(Dictionary<string, string> additionalData, string name)
            : base(name)
        {
            Mode = SelectMode.Multi;
            // Same parsing as the public constructor: missing or non-numeric input yields 0.
            RequiredRolesForSection = additionalData.ContainsKey("requiredRolesForSection") && int.TryParse(additionalData["requiredRolesForSection"], out int required) ? required : 0;
        }

        public override bool EmptyInitialSelect() => true;

        /// <summary>
        /// Uses the default profile's saved state when there is one, otherwise the localized grid
        /// name.
        /// </summary>
        public override string GetInitialProfileValue() => LoadDefaultStateFromDefaultProfile() ?? Localization.HdSectionList;

        /// <summary>
        /// TileColor and LibraryIconId are converted in place before any column check, so each
        /// column's call sees display values rather than raw integers. Once converted they are
        /// strings that no longer parse as integers, so later calls on the same row leave them
        /// unchanged.
        /// </summary>
        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            if (rowData["TileColor"] != null && int.TryParse(rowData["TileColor"].ToString(), out int color))
            {
                // An integer color becomes a CSS-style string: '#' followed by the hex form from
                // GetTileColorHexaString.
                rowData["TileColor"] = "#" + StringExtensions.GetTileColorHexaString(color);
            }
            if (rowData["LibraryIconId"] != null && int.TryParse(rowData["LibraryIconId"].ToString(), out int icon))
            {
                // The icon id becomes a URL to the Section controller's Icon action, carrying the
                // section-icon cache parameter.
                rowData["LibraryIconId"] = UrlHelper.DefaultAction("Icon", "Section", new
                {
                    id = icon,
                    cacheParams = CacheParams.SectionIcons.Value
                });
            }
            // Only the section-name column gets the tile model that SectionCell.cshtml renders;
            // other columns fall through to the base behavior.
            if (dbColumn == "sHdSection")
            {
                Dictionary<string, object> viewParameters = new Dictionary<string, object>();
                // The shortcut and removed flags depend only on whether TargetHdSectionId and
                // dHdSectionRemoved are set; a null TileType defaults to the plain Tile type.
                SectionTile tile = new SectionTile()
                {
                    tile = (string)rowData["LibraryIconId"],
                    color = (string)rowData["TileColor"],
                    isShortcut = rowData["TargetHdSectionId"] != null,
                    isRemoved = rowData["dHdSectionRemoved"] != null,
                    tileType = rowData["TileType"] != null ? (int)rowData["TileType"] : (int)tHdSection.TileTypes.Tile,
                    name = (string)rowData["sHdSection"]
                };
                viewParameters.Add("section", tile);
                return viewParameters;
            }
            return base.CustomViewParameters(dbColumn, rowData);
        }

        public override void DeclareColumns()
        {
            AddDbColumn(Localization.Service, ColumnIds.sHdSection, SqlDbType.NVarChar, viewName: "~/Views/Shared/Grid/Cells/SectionCell.cshtml", flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable);//order required for "special" cell rendering
            // Sorting this column uses the same four keys as DefaultSortExpression, so sections
            // are ordered by their place in the tree rather than by the order number alone.
            var order = AddColumn(Localization.OrderInTree, "nHdSectionOrder", SqlDbType.Int,
            flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable);
            order.Index = 2;
            order.OrderBy = "sHdSectionSort,liHdSectionParentHdSectionId,nHdSectionOrder,sHdSectionShort";
            AddDbColumn(Localization.Description, ColumnIds.mHdSectionDesc, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable);
            AddDbColumn(Localization.Folder, ColumnIds.bHdSectionFolder, SqlDbType.Bit, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable);
            AddDbColumn(Localization.Email, ColumnIds.sHdSectionEmail, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable);
            AddDbColumn(Localization.Prefix, ColumnIds.sHdSectionMessageTagPrefix, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable);
            AddDbColumn(Localization.Sufix, ColumnIds.sHdSectionMessageTagSuffix, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable);
            AddDbColumn(Localization.Process, ColumnIds.LocalizedType, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable);
            AddDbColumn(Localization.ServiceName, ColumnIds.sHdSectionShort, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable);
            AddDbColumn(Localization.Phone, ColumnIds.sHdSectionPhone, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable);
            AddDbColumn(Localization.ImapServer, ColumnIds.sHdSectionImapServer, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable);
            AddDbColumn(Localization.ImapPort, ColumnIds.ImapPort, SqlDbType.Int, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable);
            AddDbColumn(Localization.ImapSSL, ColumnIds.bHdSectionImapSsl, SqlDbType.Bit, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable);
            AddDbColumn(Localization.UserNameForReadingMessages, ColumnIds.sHdSectionMailboxLogin, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable);
            AddDbColumn(Localization.ReadOnlyUnreadMessages, ColumnIds.bHdSectionMessageReadOnlyUnread, SqlDbType.Bit, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable);
            AddDbColumn(Localization.MarkReadMessages, ColumnIds.bHdSectionMessageMarkRead, SqlDbType.Bit, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable);
            AddDbColumn(Localization.MoveReadMessagesTo, ColumnIds.sHdSectionMessageFolder, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable);
            AddDbColumn(Localization.RemoveReadMessages, ColumnIds.bHdSectionMessageRemove, SqlDbType.Bit, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable);
            AddDbColumn(Localization.NewTicketUrl, ColumnIds.sHdSectionNewHdTicketUrl, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable);
            AddDbColumn(Localization.OptionalUserFields, ColumnIds.sHdSectionUserShowFields, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable);
            AddDbColumn(Localization.ReopenIntervalDays, ColumnIds.nHdSectionUserReopenDays, SqlDbType.Float, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable);
            AddDbColumn(Localization.UserSeeTickets, ColumnIds.bHdSectionHdTicketUserRead, SqlDbType.Bit, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable);
            AddDbColumn(Localization.CustomWorkflowUrl, ColumnIds.sHdSectionHdTicketCustomWorkflowUrl, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable);
            AddDbColumn(Localization.IconName, ColumnIds.IconName, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable);
            AddDbColumn(Localization.UserManagerCanReadTickets, ColumnIds.UserManagerCanReadTickets, SqlDbType.Bit, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable);

            // Hidden data columns are fetched but not shown; they include the removal date, the
            // tree sort keys, the tile fields and the shortcut target that CustomViewParameters
            // and the sort expressions read.
            AddDataColumn("iHdSectionId", true);
            AddDataColumn("dHdSectionRemoved");
            AddDataColumn("bHdSectionDefault");
            AddDataColumn("sHdSectionSort");
            AddDataColumn("liHdSectionParentHdSectionId");
            AddDataColumn("nHdSectionOrder");
            AddDataColumn("sHdSectionShort");
            AddDataColumn("TileType");
            AddDataColumn("LibraryIconId");
            AddDataColumn("TileColor");
            AddDataColumn("TargetHdSectionId");
            // Adds the custom section columns from tHdSectionCust under the alias CHDSECTION, the
            // same alias used by the query's left join.
            AddCustomColumns("tHdSectionCust", "CHDSECTION");
        }

        /// <summary>
        /// Keys match the order column's OrderBy: the computed sort path, parent id, order number,
        /// then short name.
        /// </summary>
        public override string DefaultSortExpression()
        {
            return "sHdSectionSort,liHdSectionParentHdSectionId,nHdSectionOrder,sHdSectionShort ASC";
        }

        /// <summary>
        /// Writes the role value into the response under the same key that the dictionary
        /// constructors read.
        /// </summary>
        public override void OnInitialSelect(SelectCallbackResponse response)
        {
            response.AdditionalParameters["requiredRolesForSection"] = RequiredRolesForSection.ToString();
        }

        /// <summary>
        /// A null model uses the grid-only response constructor.
        /// </summary>
        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
            => model == null ? new SelectResponse(this) : new SelectResponse(model, this);

        /// <summary>
        /// The members used by DeclareColumns share their names with columns the query returns,
        /// such as sHdSection, LocalizedType and ImapPort.
        /// </summary>
        private enum ColumnIds
        {
            sIcon,
            sHdSection,
            nHdSectionOrder,
            mHdSectionDesc,
            bHdSectionFolder,
            sHdSectionEmail,
            sHdSectionMessageTagPrefix,
            sHdSectionMessageTagSuffix,
            LocalizedType,
            sHdSectionApprovalSchema,
            sHdSectionShort,
            sHdSectionPhone,
            sHdSectionImageFile,
            sHdSectionImapServer,
            ImapPort,
            bHdSectionImapSsl,
            sHdSectionMailboxLogin,
            bHdSectionMessageReadOnlyUnread,
            bHdSectionMessageMarkRead,
            sHdSectionMessageFolder,
            bHdSectionMessageRemove,
            sHdSectionNewTicketShowFields,
            sHdSectionNewHdTicketUrl,
            sHdSectionUserShowFields,
            nHdSectionUserReopenDays,
            bHdSectionHdTicketUserRead,
            sHdSectionHdTicketCustomWorkflowUrl,
            IconName,
            UserManagerCanReadTickets
        }

        /// <summary>
        /// Builds the SQL for this grid; FormatQuery fills the inherited _query and
        /// _whereParameters.
        /// </summary>
        public class SelectResponse : SelectCallbackResponse
        {
            public SelectResponse(HdSectionList grid)
                : base(grid)
            { }

            public SelectResponse(CallbackModel model, HdSectionList grid)
                : base(model, grid)
            { }

            protected override void FormatQuery()
            {
                // Rows start from ftHdSectionAccess for the person, with the role value written
                // into the SQL as an integer, and are then kept only if the person appears in the
                // SLA access, solver, operator or manager lists for that section. Removed sections
                // appear only when @Removed is set. Shortcuts, folders and the home-page section
                // are dropped, as are direct children of the home page when one exists. Localized
                // rows and the ticket type label are limited to the person's locale, and
                // SelectCustomColumns adds the columns from the CHDSECTION join.
                _query = @$"
SELECT S.iHdSectionId,
        S.LocalizedSection sHdSection,
        S.LocalizedSectionShort sHdSectionShort,
        S.LocalizedSectionDesc mHdSectionDesc,
        S.nHdSectionOrder,
        S.liHdSectionParentHdSectionId,
        S.sHdSectionEmail,
        S.sHdSectionMessageTagPrefix,
        S.sHdSectionMessageTagSuffix,
        S.bHdSectionDefault,
        S.sHdSectionPhone,
        S.sHdSectionImapServer,
        S.sHdSectionUserShowFields,
        S.nHdSectionUserReopenDays,
        S.bHdSectionMessageRemove,
        S.sHdSectionMailboxLogin,
        S.sHdSectionMailboxPassword,
        S.bHdSectionHdTicketUserRead,
        S.UserManagerCanReadTickets,
        S.bHdSectionFolder,
        S.sHdSectionNewHdTicketUrl,
        S.sHdSectionHdTicketCustomWorkflowUrl,
        S.dHdSectionRemoved,
        S.bHdSectionMessageReadOnlyUnread,
        S.bHdSectionMessageMarkRead,
        S.sHdSectionMessageFolder,
        S.bHdSectionImapSsl,
        S.TicketTypeId,
        S.ImapPort,
        S.UseFeedback,
        S.CustomFeedbackUrl,
        S.TileColor,
        S.TileType,
        S.LibraryIconId,
        S.DefaultLanguageId,
        S.DefaultTimeZone,
        S.CreateNewFollowingRequest,
        S.CreateNewFollowingRequestToSection,
        S.ShowInServiceCatalog,
        S.TargetHdSectionId,
	dbo.fnHdSectionWithoutLast(iHdSectionId) as sHdSectionSort, 
	Type.LocalizedType,
    S.IconName
	{SelectCustomColumns()}
FROM ftHdSectionAccess(@personId,{((HdSectionList)_grid).RequiredRolesForSection}, 0) AvailableSections
	    join vHdSectionLoc S on AvailableSections.SectionId = S.iHdSectionId 
	LEFT JOIN vTicketTypeLoc Type ON Type.id=S.TicketTypeId AND Type.TicketTypeLocaleId = @iLocaleId
	LEFT JOIN tHdSectionCust CHDSECTION ON CHDSECTION.liHdSectionId=S.iHdSectionId 
WHERE (S.dHdSectionRemoved IS NULL OR @Removed = 1) AND S.TargetHdSectionId IS NULL AND S.bHdSectionFolder = 0
	AND (
            iHdSectionId IN 
            (
                SELECT iHdSectionId
				FROM
				    (
                        SELECT 
                            liSlaAccessHdSectionId iHdSectionId, 
                            liSlaAccessPersonId iPersonId 
                        FROM vSlaAccess
                        UNION
                        SELECT
						    HdSectionId iHdSectionId, 
						    PersonId iPersonId 
					    FROM HdSectionSolver
					    UNION
					    SELECT 
						    HdSectionId iHdSectionId, 
						    PersonId iPersonId 
					    FROM vHdSectionOperator
					    UNION
					    SELECT 
						    HdSectionId iHdSectionId, 
						    PersonId iPersonId 
					    FROM HdSectionManager
                    ) ST
				WHERE ST.iPersonId = @personId
            )
        )
    AND S.HomePage != 1 
    AND (S.liHdSectionParentHdSectionId != (SELECT top 1 HPsec.iHdSectionId from vHdSectionLoc HPsec WHERE HPsec.HomePage = 1) or S.liHdSectionParentHdSectionId is null or (SELECT top 1 HPsec.iHdSectionId from vHdSectionLoc HPsec WHERE HPsec.HomePage = 1) is null)
    AND S.iHdSectionLocaleId = @iLocaleId";
                // Binds the three named parameters the query uses: the grid's ShowRemoved flag,
                // the current person id and that person's locale.
                _whereParameters.Add("Removed", _grid.ShowRemoved, DbType.Boolean);
                _whereParameters.Add("personId", PersonPrincipal.CurrentPersonId, DbType.Int32);
                _whereParameters.Add("iLocaleId", PersonPrincipal.CurrentPerson.LocaleId(), DbType.Int32);
            }
        }
    }
}
