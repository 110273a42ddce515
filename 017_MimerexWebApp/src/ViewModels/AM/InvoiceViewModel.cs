/*
 * Carries an invoice submission posted as JSON, with camelCase names set by JsonProperty, and
 * turns it into an ObjectsToCreateFromInvoice. FileName has no attribute, so Newtonsoft.Json uses
 * its C# name.
 */
using Mimerex.API.AM.Model;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Mappers.AM;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Mimerex.WebApp.ViewModels.AM;

public class InvoiceViewModel
{
    [JsonProperty("parentId")]
    public int? ParentId { get; set; }

    [JsonProperty("storeDirectoryId")]
    public Guid StoreDirectoryId { get; set; }

    [JsonProperty("ticketId")]
    public int TicketId { get; set; }

    [JsonProperty("document")]
    public string Document { get; set; }

    [JsonProperty("loadDocument")]
    public bool LoadDocument { get; set; } = true;

    public string FileName { get; set; }

    [JsonProperty("items")]
    public List<GridDataItem> Items { get; set; }

    /// <summary>
    /// The mapper builds the result first. DocumentInfo is then filled by parsing the Document
    /// string as JSON, replacing whatever the mapper put there.
    /// </summary>
    public ObjectsToCreateFromInvoice ToProcessModel()
    {
        var toProcessModel = AMDocumentMapper.ToObjectsToCreateFromInvoice(this);
        toProcessModel.DocumentInfo = JsonConvert.DeserializeObject<AMDocumentsModel>(this.Document);
        return toProcessModel;
    }
}
