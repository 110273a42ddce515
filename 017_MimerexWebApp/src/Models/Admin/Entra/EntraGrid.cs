/*
 * Lists Azure AD tenants to administrators and turns each feature column into a feature model for
 * a consent cell. The constructor declares the columns, whose set depends on which modules are
 * activated, and then loads the default state. The select response reads every AzureAdTenant row
 * together with tenant-independent feature flags from tProperty and a per-row AllowDelete flag.
 * When a cell is rendered, CustomViewParameters parses the column name into ColumnIds, builds the
 * matching feature model through IEntraService, initializes its settings and passes it to the view
 * as "value". Any column it does not handle goes to the base grid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.Global;
using Mimerex.API.Common;

namespace Mimerex.WebApp.Models.Admin.Entra;

[AccessAuthorize(Roles = "Administrator")]
public class EntraGrid : WebGrid
{
    public const string PROFILE_NAME = "Admin\\EntraGrid";

    /// <summary>
    /// Member names double as database column names. CustomViewParameters parses dbColumn strings
    /// back into these values, so renaming a member breaks that lookup and the query column it maps
    /// to.
    /// </summary>
    public enum ColumnIds
    {
        CheckBoxSelect,
        AzureTenantId,
        Name,
        ScimSecretTokenHashLastGenerated,
        UserPortraits,
        UserPresence,
        FilePickerEnabled,
        TeamsNotifications,
        KnowledgeBaseSharePointEnabled,
        Intune,
        MicrosoftToDo,
        M365Licenses,
        AutomaticReplies,
        Calendar,
        Shifts
    }

    public override bool CountTotalItems => true;

    /// <summary>
    /// DeclareColumns runs before LoadDefaultState, so the column set already reflects module
    /// activation when the default state is applied.
    /// </summary>
    public EntraGrid() : base(PROFILE_NAME)
    {
        AllowHighlight = true;
        ShowViews = false;
        DeclareColumns();
        LoadDefaultState();
    }

    /// <summary>
    /// additionalData is ignored; this overload builds the same grid as the parameterless
    /// constructor.
    /// </summary>
    public EntraGrid(Dictionary<string, string> additionalData) : this()
    {
    }

    public override bool EmptyInitialSelect()
    {
        return true;
    }

    public override string GetInitialProfileValue()
    {
        return Localization.Admin_EntraGrid_StateString;
    }

    public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
    {
        // A null model selects the constructor that takes only the grid. Otherwise the callback
        // model is passed on as well.
        return model == null ? new EntraSelectResponse(this) : new EntraSelectResponse(model, this);
    }

    public class EntraSelectResponse : SelectCallbackResponse
    {
        public EntraSelectResponse(EntraGrid grid) : base(grid)
        {
        }

        public EntraSelectResponse(CallbackModel model, EntraGrid grid) : base(model, grid)
        {
        }

        protected override void FormatQuery()
        {
            _query =
                @"select
	                        *,
	                        null as TeamsNotifications,
	                        isnull((select bPropertyValue from tProperty where sProperty = 'Attachments.FilePicker.Enabled'), 0) as FilePickerEnabled,
	                        isnull((select bPropertyValue from tProperty where sProperty = 'KnowledgeBase.Sharepoint.Enabled'), 0) as KnowledgeBaseSharePointEnabled,
	                        isnull((select sPropertyValue from tProperty where sProperty = 'KnowledgeBase.Sharepoint.Path'), '') as KnowledgeBaseSharePointPath,
                            isnull((select bPropertyValue from tProperty where sProperty = 'Microsoft.ToDo.Enabled'), 0) as MicrosoftToDo,
	                        CASE WHEN AzureTenantId = (select top 1 AzureTenantId from AzureAdTenant where id = @tenantId) THEN 0 ELSE 1 END AS AllowDelete
                        from AzureAdTenant";

            // Binds @tenantId to the current person's AzureAdTenantId as an Int32. Without it, the
            // AllowDelete comparison has no value to match.
            _whereParameters.Add("tenantId", PersonPrincipal.CurrentPerson.AzureAdTenantId, DbType.Int32);
        }
    }

    /// <summary>
    /// Builds the view parameters for a single cell. The branches run in a fixed order: unknown
    /// column names, the token date, Teams notifications, non-bool values, then feature columns.
    /// The order matters because the later branches assume the earlier ones did not apply.
    /// </summary>
    public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
    {
        var mngr = DIContainerAccessor.Get<IEntraService>();
        // Reads "id" and AzureTenantId from the row; DeclareColumns adds both as data columns. A
        // missing or non-numeric id makes Convert.ToInt32 throw.
        var tenantId = Convert.ToInt32(rowData["id"]);
        var tenantGuid = rowData[ColumnIds.AzureTenantId.ToString()].ToString();

        // Names that are not ColumnIds members, such as the AllowDelete data column, fall through
        // to the base grid.
        if (!Enum.TryParse(dbColumn, out ColumnIds id))
        {
            return base.CustomViewParameters(dbColumn, rowData);
        }

        // The token timestamp is passed through unchanged for DateTimeCell.
        if (id == ColumnIds.ScimSecretTokenHashLastGenerated)
        {
            return new Dictionary<string, object>
                {
                    {
                    "value", rowData[dbColumn]
                    }
                };
        }

        // This check must come before the bool test. The query selects null as TeamsNotifications,
        // so the value is never a bool; the model is therefore created with enabled set to false
        // and left to InitSettings.
        if (id == ColumnIds.TeamsNotifications)
        {
            var model = mngr.CreateFeatureModel<TeamsNotificationsFeatureModel>(false, tenantGuid, tenantId);
            mngr.InitSettings(model, true, true);
            return new Dictionary<string, object>
                {
                    {
                    "value", model
                    }
                };
        }

        bool isChecked;
        // Only a bool cell value goes on. For example, the Name column holds a string and so
        // returns to the base grid here.
        if (rowData[dbColumn] is bool checkValue)
        {
            isChecked = checkValue;
        }
        else
        {
            return base.CustomViewParameters(dbColumn, rowData);
        }

        // Maps each feature column to its model type. The cell's bool becomes the model's enabled
        // argument, for example true for FilePickerEnabled when its property is 1. Columns with no
        // mapping, such as CheckBoxSelect, give null.
        var featureModel = id switch
        {
            ColumnIds.UserPortraits => mngr.CreateFeatureModel<UserPortraitsFeatureModel>(isChecked, tenantGuid, tenantId),
            ColumnIds.UserPresence => mngr.CreateFeatureModel<UserPresenceFeatureModel>(isChecked, tenantGuid, tenantId),
            ColumnIds.AutomaticReplies => mngr.CreateFeatureModel<AutoRepliesFeatureModel>(isChecked, tenantGuid, tenantId),
            ColumnIds.Calendar => mngr.CreateFeatureModel<CalendarFeatureModel>(isChecked, tenantGuid, tenantId),
            ColumnIds.Shifts => mngr.CreateFeatureModel<ShiftsFeatureModel>(isChecked, tenantGuid, tenantId),
            ColumnIds.FilePickerEnabled => mngr.CreateFeatureModel<FilePickerFeatureModel>(isChecked, tenantGuid, tenantId),
            ColumnIds.KnowledgeBaseSharePointEnabled => mngr.CreateFeatureModel<KnowledgesSharePointFeatureModel>(isChecked, tenantGuid, tenantId),
            ColumnIds.Intune => mngr.CreateFeatureModel<IntuneFeatureModel>(isChecked, tenantGuid, tenantId),
            ColumnIds.MicrosoftToDo => mngr.CreateFeatureModel<MicrosoftToDoFeatureModel>(isChecked, tenantGuid, tenantId),
            ColumnIds.M365Licenses => mngr.CreateFeatureModel<M365LicenseImportModel>(isChecked, tenantGuid, tenantId),
            _ => (EntraFeatureModel)null
        };

        if (featureModel == null)
        {
            return base.CustomViewParameters(dbColumn, rowData);
        }

        // Settings are initialized only after a model was created, so the base fallback above
        // never touches IEntraService state.
        mngr.InitSettings(featureModel, true, true);
        return new Dictionary<string, object>
            {
                {
                "value", featureModel
                }
            };
    }

    /// <summary>
    /// The fixed columns come first. Feature columns are added only when their module is active,
    /// and all of them render through Consent.cshtml without filtering. A column left out here gets
    /// no cell, even though the query still returns its value.
    /// </summary>
    public override void DeclareColumns()
    {
        AddCheckboxColumn(ColumnIds.CheckBoxSelect, EGridListHeaderDataFlag.gccfNoFilter | EGridListHeaderDataFlag.gccfAlignCenter | EGridListHeaderDataFlag.gccfPermanentCheckbox);
        AddDbColumn(Localization.EntraTenantId, ColumnIds.AzureTenantId, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Localization.Name, ColumnIds.Name, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Localization.SecretTokenGenerated, ColumnIds.ScimSecretTokenHashLastGenerated, SqlDbType.DateTime, "~/Views/Shared/Grid/Cells/DateTimeCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignRight);

        AddDbColumn(Localization.UserPortraitsFromMicrosoftEntraId, ColumnIds.UserPortraits, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/Consent.cshtml", EGridListHeaderDataFlag.gccfNoFilter);
        if (Activation.IsModuleActivated(ModuleInfo.ModuleId.ActiveDir) || Activation.IsModuleActivated(ModuleInfo.ModuleId.Extranet))
        {
            AddDbColumn(Localization.UserPresence, ColumnIds.UserPresence, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/Consent.cshtml", EGridListHeaderDataFlag.gccfNoFilter);
            AddDbColumn(Localization.AutoRepliesLabel, ColumnIds.AutomaticReplies, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/Consent.cshtml", EGridListHeaderDataFlag.gccfNoFilter);
            AddDbColumn(Localization.CalendarLabel, ColumnIds.Calendar, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/Consent.cshtml", EGridListHeaderDataFlag.gccfNoFilter);
            AddDbColumn(Localization.ShiftsLabel, ColumnIds.Shifts, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/Consent.cshtml", EGridListHeaderDataFlag.gccfNoFilter);

            AddDbColumn(Localization.AttachmentsFromSharePoint, ColumnIds.FilePickerEnabled, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/Consent.cshtml", EGridListHeaderDataFlag.gccfNoFilter);
            AddDbColumn(Localization.MicrosoftToDo, ColumnIds.MicrosoftToDo, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/Consent.cshtml", EGridListHeaderDataFlag.gccfNoFilter);
        }

        if (Activation.IsModuleActivated(ModuleInfo.ModuleId.KnowledgeBaseSharepoint))
        {
            AddDbColumn(Localization.KnowledgesFromSharePoint, ColumnIds.KnowledgeBaseSharePointEnabled, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/Consent.cshtml", EGridListHeaderDataFlag.gccfNoFilter);
            // The SharePoint path is exposed as row data only together with its column, although
            // the query selects it in every case.
            AddDataColumn("KnowledgeBaseSharePointPath");
        }

        if (Activation.IsModuleActivated(ModuleInfo.ModuleId.NotificationsViaMicrosoft))
        {
            AddDbColumn(Localization.NotificationsViaMicrosoftTeams, ColumnIds.TeamsNotifications, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/Consent.cshtml", EGridListHeaderDataFlag.gccfNoFilter);
        }

        if (Activation.IsModuleActivated(ModuleInfo.ModuleId.MicrosoftIntune))
        {
            AddDbColumn(Localization.MicrosoftIntuneConnector, ColumnIds.Intune, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/Consent.cshtml", EGridListHeaderDataFlag.gccfNoFilter);
        }
        
        if (Activation.IsModuleActivated(ModuleInfo.ModuleId.Licenses))
        {
            AddDbColumn(Localization.Microsoft365Licenses, ColumnIds.M365Licenses, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/Consent.cshtml", EGridListHeaderDataFlag.gccfNoFilter);
        }

        // These data columns feed CustomViewParameters ("id", AzureTenantId) and the row's delete
        // permission (AllowDelete).
        AddDataColumn("id", true);
        AddDataColumn("AllowDelete");
        AddDataColumn(ColumnIds.AzureTenantId.ToString());
    }

    /// <summary>
    /// Rows are sorted by tenant name, ascending.
    /// </summary>
    public override string DefaultSortExpression()
    {
        return "[Name] ASC";
    }
}
