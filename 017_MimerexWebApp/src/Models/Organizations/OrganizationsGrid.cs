/*
 * Defines the administration grid of organizations: its columns, row styling and the SQL that
 * fetches rows from tAccount. The constructor sets the profile name, declares columns and loads
 * saved state; an optional dictionary can switch on ShowRemoved. Select callbacks produce an
 * OrganizationsSelectResponse whose FormatQuery joins creator, modifier and remover names,
 * formatted address strings and custom columns. Removed rows are excluded unless ShowRemoved is
 * set, and removed rows that do appear get a distinct CSS class.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using Mimerex.WebApp.Resources;
using Dapper;

namespace Mimerex.WebApp.Models.Organizations
{
  /// <summary>
  /// Grid for organization administration.
  /// </summary>
  [AccessAuthorize(Roles = "Administrator, SettingsManager, ContactManager")]
  public class OrganizationsGrid : WebGrid
  {
    /// <summary>
    /// Passed to the base constructor as the grid's profile name.
    /// </summary>
    public const string PROFILE_NAME = @"Hd\AccountListCtrl"; 

    /// <summary>
    /// Columns of the grid.
    /// </summary>
    public enum ColumnIds
    {
      /// <summary>
      /// Members are passed as column ids to the column declarations below; not every member is
      /// declared as a column here.
      /// </summary>
      sIcon,
      sAccount,
      dCreated,
      dModified,
      dRemoved,
      sModifiedByPerson,
      sCreatedByPerson,
      sRemovedByPerson,
      sEmployeeCount,
      Phone,
      Phone2,
      Email,
      Email2,
      Web,
      Fax,
      IdentificationNumber,
      TaxIdentificationNumber,
      Address,
      Address2,
      cCheckBoxSelect
    }

    public class OrganizationsSelectResponse : SelectCallbackResponse
    {
      public OrganizationsSelectResponse(OrganizationsGrid grid) : base(grid) { }
      public OrganizationsSelectResponse(CallbackModel model, OrganizationsGrid grid) : base(model, grid) { }

      protected override void FormatQuery()
      {
        // LEFT JOINs keep accounts whose creator, modifier or remover person is missing, with null
        // names. The CACCOUNT alias must match the one given to AddCustomColumns in
        // DeclareColumns.
        _query = $@"
 SELECT A.*, 
dbo.fAddressString(A.AddressId) as Address, dbo.fAddressString(A.Address2Id) as Address2, 
PCREATE.sPerson sCreatedByPerson, PMODIFY.sPerson sModifiedByPerson, PREMOVE.sPerson sRemovedByPerson 
{SelectCustomColumns()}
FROM tAccount A 
LEFT JOIN tPerson PCREATE ON PCREATE.iPersonId = A.liCreatedPersonId 
LEFT JOIN tPerson PMODIFY ON PMODIFY.iPersonId = A.liModifiedPersonId 
LEFT JOIN tPerson PREMOVE ON PREMOVE.iPersonId = A.liRemovedPersonId 
LEFT JOIN tAccountCust CACCOUNT ON A.iAccountId = CACCOUNT.liAccountId 
WHERE (A.dRemoved IS NULL OR @showRemoved = 1)
";        

        // Bound as a boolean, so a true value makes the WHERE clause also admit removed accounts.
        _whereParameters.Add("showRemoved", _grid.ShowRemoved, DbType.Boolean);
      }
    }

    public override bool CountTotalItems => true;

    public OrganizationsGrid() : base(PROFILE_NAME)
    {
      AllowHighlight = true;
      AllowClickToUrl = true;

      DeclareColumns();
      LoadState();
    }

    /// <summary>
    /// Initialize grid with additional data.
    /// </summary>    
    public OrganizationsGrid(Dictionary<string, string> additionalData) : this()
    {
      // bool.Parse accepts only true or false, ignoring case and surrounding spaces, and throws on
      // anything else; a missing key leaves ShowRemoved as the parameterless constructor left it.
      if (additionalData.ContainsKey("showRemoved"))
      {
        ShowRemoved = bool.Parse(additionalData["showRemoved"]);
      }
    }

    public override bool EmptyInitialSelect() { return true; }

    public override string GetInitialProfileValue() { return Localization.Admin_Organizations_StateString; }

    public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
    {
      // A null model produces a response built from the grid alone.
      return model == null ? new OrganizationsSelectResponse(this) : new OrganizationsSelectResponse(model, this);
    }

    public override string RowClass(IDictionary<string, object> rowData)
    {
      var retVal = "";

      // Reads the dRemoved data column declared in DeclareColumns; the class string ends with a
      // space so further classes can be appended.
      if (rowData["dRemoved"] != null)
        retVal += "grid-ticket-closed ";

      return retVal;
    }

    public override void DeclareColumns()
    {
      // column for multi-select checkbox
      AddCheckboxColumn(ColumnIds.cCheckBoxSelect, EGridListHeaderDataFlag.gccfNoFilter | EGridListHeaderDataFlag.gccfAlignCenter | EGridListHeaderDataFlag.gccfPermanentCheckbox);

      AddDbColumn(Localization.Name, ColumnIds.sAccount, SqlDbType.NVarChar);
      AddDbColumn(Localization.Phone, ColumnIds.Phone, SqlDbType.NVarChar);
      AddDbColumn(Localization.Phone2, ColumnIds.Phone2, SqlDbType.NVarChar);
      AddDbColumn(Localization.Fax, ColumnIds.Fax, SqlDbType.NVarChar);
      AddDbColumn(Localization.Email, ColumnIds.Email, SqlDbType.NVarChar);
      AddDbColumn(Localization.Email2, ColumnIds.Email2, SqlDbType.NVarChar);
      AddDbColumn(Localization.Address, ColumnIds.Address, SqlDbType.NVarChar);
      AddDbColumn(Localization.Address2, ColumnIds.Address2, SqlDbType.NVarChar);
      AddDbColumn(Localization.Web, ColumnIds.Web, SqlDbType.NVarChar);
      AddDbColumn(Localization.IdentificationNumber, ColumnIds.IdentificationNumber, SqlDbType.NVarChar);
      AddDbColumn(Localization.TaxIdentificationNumber, ColumnIds.TaxIdentificationNumber, SqlDbType.NVarChar);
      // Only the three date columns pass explicit flags, making them sortable and right-aligned.
      AddDbColumn(Localization.Created, ColumnIds.dCreated, SqlDbType.DateTime, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignRight);
      AddDbColumn(Localization.ModifiedDate, ColumnIds.dModified, SqlDbType.DateTime, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignRight);
      AddDbColumn(Localization.Removed_1, ColumnIds.dRemoved, SqlDbType.DateTime, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignRight);
      AddDbColumn(Localization.ModifiedByPerson, ColumnIds.sModifiedByPerson, SqlDbType.NVarChar);

      // iAccountId is the row key; sAccount and dRemoved are carried as data without links, and
      // RowClass reads dRemoved.
      AddDataColumn("iAccountId", key: true);
      AddDataColumn("sAccount", isLink: false);
      AddDataColumn("dRemoved", isLink: false);

      // Custom columns from tAccountCust use the CACCOUNT alias that the select query joins on.
      AddCustomColumns("tAccountCust", "CACCOUNT");
    }

    public override string DefaultSortExpression() { return "sAccount ASC"; }
  }
}
