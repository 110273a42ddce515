/*
 * Lower-case property names shape a purchase order payload: vendor, shipping and billing sites, an
 * item list, costs, cost center and creator. ToCustomColumn wraps one named value into a
 * custom-column record for a ticket in tHdTicketCust.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Mimerex.WebApp.Models.SD.Ticket;

public class PurchaseOrderJsonModel
{
    public int vendorId { get; set; }
    public int shippingSite { get; set; }
    public int billingSite { get; set; }
    public List<PurchaseOrderJsonItemModel> items { get; set; }
    public double shippingCost { get; set; }
    public double salesTax { get; set; }
    public double totalCostVendor { get; set; }
    public double totalCostSite { get; set; }
    public int costCenter { get; set; }
    public DateTime created { get; set; }
    public int createdBy { get; set; }

    /// <summary>
    /// Uses only its arguments and none of the order's own fields. The result holds exactly one
    /// ColumnValue.
    /// </summary>
    public API.Common.Model.CustomColumnsModel ToCustomColumn(int ticketId, string columnName, object value)
    {
        var result = new API.Common.Model.CustomColumnsModel();
        var columnValue = new API.Common.Model.ColumnValue { ColumnName = columnName, Value = value };

        result.EntityId = ticketId;
        result.ColumnValues = [columnValue];
        result.CustomTableName = "tHdTicketCust";
        return result;
    }
}

public class PurchaseOrderJsonItemModel
{
    public int itemId { get; set; }
    public int quantity { get; set; }
    /// <summary>
    /// Json.NET leaves price out of the written JSON when it is null, which is the default for a
    /// string.
    /// </summary>
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string price { get; set; }
}
