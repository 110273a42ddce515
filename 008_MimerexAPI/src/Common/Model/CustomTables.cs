/*
 * Lists custom table names as constants and maps each one, through KeyMapping, to its key column
 * name; for example, KeyMapping[CustomTables.tSla] yields "liSlaId". Lookups use the default
 * case-sensitive comparer, and the indexer throws KeyNotFoundException for a table that is not
 * listed.
 */
using System.Collections.Generic;

namespace Mimerex.API.Common.Model;

public static class CustomTables
{
  public const string tHdTicket = "tHdTicketCust";
  public const string tHdSection = "tHdSectionCust";
  public const string tSla = "tSlaCust";
  public const string tPerson = "tPersonCust";
  public const string tAccount = "tAccountCust";
  public const string tblLicHist = "LicHistCust";
  public const string tblProduct = "ProductCust";
  public const string TicketState = "TicketStateCust";
  public const string NodeRelation = "NodeRelationCust";

  public static readonly Dictionary<string, string> KeyMapping = new()
  {
    { tHdTicket, "liHdTicketId" },
    { tHdSection, "liHdSectionId" },
    { tSla, "liSlaId" },
    { tPerson, "liPersonId" },
    { tAccount, "liAccountId" },
    { tblLicHist, "LicHistId" },
    { tblProduct, "ProductId" },
    { TicketState, "TicketStateId" },
    { NodeRelation, "NodeRelationId" }
  };
}
