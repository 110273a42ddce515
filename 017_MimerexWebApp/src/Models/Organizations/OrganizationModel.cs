/*
 * Loads, saves, soft-deletes and restores organization rows in tAccount, together with two
 * optional addresses and custom column values, using Dapper inside a ConnectionScope.
 * GetOrganization reads the account, then fills both addresses through GetAddress and loads custom
 * columns keyed by the account id. CreateOrUpdate works in one transaction: it writes the
 * addresses first so their generated ids can be stored on the account, then writes the account,
 * then the custom columns, then an audit record. Delete and Recover set or clear the removal
 * timestamp and write one audit record per item. Delete also marks the organization's people
 * removed and detaches it from tickets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.Common;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Dapper;
using Dapper.Contrib.Extensions;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models.Organizations
{
  public class OrganizationModel : tAccount
  {
    /// <summary>
    /// Length limits exposed as public fields; nothing in this class enforces them.
    /// </summary>
    public int MaxAccountLength = 255;
    public int MaxWebLength = 50;
    public int MaxEmailLength = 50;
    public int MaxPhoneLength = 30; 
    public int MaxFaxLength = 30;
    public int MaxIdLength = 20;

    public override string sAccount { get { return base.sAccount; } set { base.sAccount = value; } }

    public tAddress Address { get; set; }
    /// <summary>
    /// When true on an existing account, CreateOrUpdate clears AddressId on the account and then
    /// deletes the Address row.
    /// </summary>
    public bool DeleteAddress { get; set; }
    public tAddress Address2 { get; set; }
    public bool DeleteAddress2 { get; set; }

    public CustomColumns CustomCols { get; set; }

    public OrganizationModel()
    {
      // GetOrganization replaces these defaults with columns loaded for the account id.
      CustomCols = new CustomColumns(true, "tAccountCust");      
    }

    public static OrganizationModel GetOrganization(int id)
    {
      var retVal = new OrganizationModel();

      using (var scope = ConnectionScope.Get())
      {
        // An id of 0 skips the query and keeps a blank model for a new organization, whose
        // addresses then come back as empty tAddress objects.
        if (id != 0)
        {
          retVal = scope.Connection.Query<OrganizationModel>(@"select * from tAccount where iAccountId = @AccountId", new { AccountId = id }, transaction: scope.Transaction).SingleOrDefault();
      }
      }

      // An unknown id yields a placeholder whose name is the localized not-found text, with
      // Address and Address2 left null and CustomCols at its constructor default.
      if (retVal == null)
      {
        var model = new OrganizationModel { sAccount = Localization.RecordDoesNotExist };
        return model;
      }

      // A missing address id gives an empty tAddress rather than null, so CreateOrUpdate can read
      // Address.id directly.
      retVal.Address = GetAddress(retVal.AddressId);
      retVal.Address2 = GetAddress(retVal.Address2Id);
      retVal.CustomCols = new CustomColumns(retVal.iAccountId, "tAccountCust");

      return retVal;
    }

    public static tAddress GetAddress(int? id)
    {
      var retVal = new tAddress();
      using (var scope = ConnectionScope.Get())
      {
        // Null or 0 returns a new empty tAddress without querying; a nonzero id with no matching
        // row returns null from SingleOrDefault.
        if (id.HasValue && id != 0)
        {
          retVal = scope.Connection.Query<tAddress>(@"select * from tAddress where id = @id", new { id = id.Value }, transaction: scope.Transaction).SingleOrDefault();
        }
    }

      return retVal;
    }

    public static bool Delete(string ids)
    {
      // The comma-separated ids are parsed to integers; an empty list returns false before any
      // connection is opened.
      List<int> organizationIds = ids.ToIntList();
      if (organizationIds.Count() == 0)
        return false;

      using (var scope = ConnectionScope.Get())
      {
        scope.BeginTransaction();

        // The people are read before the update because the update sets dPersonRemoved, after
        // which this filter would find nothing; the list feeds the per-person audit records.
        IEnumerable<tPerson> persons = scope.Connection.Query<tPerson>(@"SELECT * FROM tPerson where liAccountId in @organizationIds and dPersonRemoved is null", new { organizationIds }, transaction: scope.Transaction);
        scope.Connection.Execute(@"update tPerson set dPersonRemoved = getutcdate() where liAccountId in @organizationIds and dPersonRemoved is null", new { organizationIds }, transaction: scope.Transaction);
        foreach (tPerson person in persons)
        {
          List<KeyValuePair<string, string>> restr = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("Id", person.iPersonId.ToString()), new KeyValuePair<string, string>("Name", person.sPerson) };
          AuditLog.LogAuditRecord(AuditLog.MessageType.PersonRemoved, restr, true);
      }

        // Accounts that are already removed keep their original dRemoved, but the loop below still
        // writes an audit record for every id passed in.
        scope.Connection.Execute(@"update tAccount set dRemoved = getutcdate() where iAccountId in @organizationIds and dRemoved is null", new { organizationIds }, transaction: scope.Transaction);
        foreach (int accountId in organizationIds)
        {
          // The name is read per id for the audit record; an id with no row gives a null name.
          string accountName = scope.Connection.QueryFirstOrDefault<string>("SELECT [sAccount] FROM [tAccount] WHERE [iAccountId] = @id", new { id = accountId }, transaction: scope.Transaction);
          List<KeyValuePair<string, string>> restr = new List<KeyValuePair<string, string>>() {
            new KeyValuePair<string, string>("Id", accountId.ToString()),
            new KeyValuePair<string, string>("Name", accountName),
            new KeyValuePair<string, string>("Organization in tickets", $"Removing information about organization {accountId} with name {accountName} from tickets")
          };

          AuditLog.LogAuditRecord(AuditLog.MessageType.AccountRemoved, restr, true);
        }

      
        // Every ticket whose RelatedAccountId is one of these ids loses that link, inside the same
        // transaction as the removals.
        scope.Connection.Execute(@"update tHdTicket set RelatedAccountId = null where RelatedAccountId in @organizationIds", new { organizationIds }, transaction: scope.Transaction);

        scope.CommitTransaction();
      }

      return true;
    }

    public static bool Recover(string ids)
    {
      using (var scope = ConnectionScope.Get())
      {
        scope.BeginTransaction();

        string query = string.Empty;
        // The raw string is split without parsing, so each piece is bound as a string parameter
        // and logged verbatim; an empty input still yields one empty piece. The method always
        // returns true.
        foreach (string account in ids.Split(','))
        {
          query = "UPDATE tAccount SET dRemoved = NULL WHERE iAccountId = @id";
          scope.Connection.Execute(query, new { id = account }, transaction: scope.Transaction);

          var accountName = scope.Connection.QueryFirstOrDefault<string>("SELECT [sAccount] FROM [tAccount] WHERE [iAccountId] = @id", new { id = account }, transaction: scope.Transaction);

          var logParams = new List<KeyValuePair<string, string>>()
          {
            new KeyValuePair<string, string>("Id", account),
            new KeyValuePair<string, string>("Name", accountName)
          };
          AuditLog.LogAuditRecord(AuditLog.MessageType.AccountRestored, logParams, true);
        }

        scope.CommitTransaction();
      }

      return true;
    }

    public static bool CreateOrUpdate(OrganizationModel model)
    {
      // Captured before saving because Dapper.Contrib's Insert writes the generated key into
      // iAccountId, so the id alone could not tell insert from update afterwards.
      var update = model.iAccountId != 0;

      using (var scope = ConnectionScope.Get())
      { 
        scope.BeginTransaction();

        // A stored address id means the existing row is updated in place from model.Address.
        if (model.AddressId != null && model.AddressId != 0)
        {
          scope.Connection.Update(model.Address, transaction: scope.Transaction);
        }
        else
        {
          // Dapper.Contrib's Insert assigns the generated id to Address.id, which becomes the
          // account's AddressId below.
          if (IsAddressFilled(model.Address) && model.Address.id == 0) //insert only if at least one field is filled
            scope.Connection.Insert(model.Address, transaction: scope.Transaction);
        }

        if (model.Address2Id != null && model.Address2Id != 0)
        {
          scope.Connection.Update(model.Address2, transaction: scope.Transaction);
        }
        else
        {
          if (IsAddressFilled(model.Address2) && model.Address2.id == 0) //insert only if at least one field is filled
          scope.Connection.Insert(model.Address2, transaction: scope.Transaction);
        }

        model.dModified = DateTime.Now;
        model.liModifiedPersonId = PersonPrincipal.CurrentPersonId;

        // An address that was never inserted still has id 0 and becomes null. For example, a blank
        // Address with id 0 leaves AddressId null, so the account does not point at a missing row.
        model.AddressId = model.Address.id;
        model.Address2Id = model.Address2.id;
        if (model.AddressId == 0) model.AddressId = null;
        if (model.Address2Id == 0) model.Address2Id = null;

        if (model.iAccountId != 0)
        {
          // The address objects are kept before the ids are cleared, so the account is updated to
          // stop pointing at them before the rows are deleted.
          tAddress deleteAddress = model.Address;
          if (model.DeleteAddress)
            model.AddressId = null;

          tAddress deleteAddress2 = model.Address2;
          if (model.DeleteAddress2)
            model.Address2Id = null;

          // The generic argument limits the write to the properties of tAccount, so the address
          // and custom column members of this model are not written to that table.
          scope.Connection.Update<tAccount>(model, transaction: scope.Transaction);

          if (model.DeleteAddress)
            scope.Connection.Delete(deleteAddress, transaction: scope.Transaction);

          if (model.DeleteAddress2)
            scope.Connection.Delete(deleteAddress2, transaction: scope.Transaction);
        }
        else
        {
          model.dCreated = DateTime.Now;
          model.liCreatedPersonId = PersonPrincipal.CurrentPersonId;
          // After this insert iAccountId holds the new key, which the custom column and audit
          // steps below use.
          scope.Connection.Insert<tAccount>(model, transaction: scope.Transaction);
        }

        // A new account's custom columns take the freshly generated account id before their values
        // are saved.
        if (model.CustomCols.Id == 0)
        {
          model.CustomCols.Id = model.iAccountId;
        }

        model.CustomCols.UpdateValues();

        var logParams = new List<KeyValuePair<string, string>>
        {
          new KeyValuePair<string, string>("Id", model.iAccountId.ToString()),
          new KeyValuePair<string, string>("Name", model.sAccount)
        };

        if (update)
        {
          AuditLog.LogAuditRecord(AuditLog.MessageType.AccountUpdated, logParams, true);
        }
        else
        {
          AuditLog.LogAuditRecord(AuditLog.MessageType.AccountAdded, logParams, true);
        }

        scope.CommitTransaction();
      }

      return true;
    }

    public static bool NameAlreadyTaken(int organizationId, string name)
    {
      using (var scope = ConnectionScope.Get())
      {
        // Returns true when another account already has this name. The current id is excluded so a
        // record does not clash with itself, and no row maps to false through SingleOrDefault.
        string query = "select TOP 1 1 from tAccount where sAccount = @name and iAccountId != @id";
        return scope.Connection.Query<bool>(query, new { id = organizationId, name = name }, transaction: scope.Transaction).SingleOrDefault();
      }
    }

    private static bool IsAddressFilled(tAddress address)
    {
      // Only City, Country, ZIP and Street are checked; an address with only other fields set is
      // not inserted.
      return !string.IsNullOrEmpty(address.City) || !string.IsNullOrEmpty(address.Country) || !string.IsNullOrEmpty(address.ZIP) || !string.IsNullOrEmpty(address.Street);
    }
  }
}
