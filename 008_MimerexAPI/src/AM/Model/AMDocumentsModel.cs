using System;
using System.Collections.Generic;
using Mimerex.API.Common.Model;

namespace Mimerex.API.AM.Model;

/// <summary>
/// An asset document (invoice, delivery note, contract, ...) as it is created or edited: its
/// type, numbers, dates, vendor and folder, and the objects, licenses and files it comes with.
/// Ids lists (comma-separated) the documents an edit applies to.
/// </summary>
public class AMDocumentsModel
{
    public string Ids { get; set; }
    public int Type { get; set; }
    public string Name { get; set; }
    public string IdNumber { get; set; }
    public bool IsIdNumberGenerated { get; set; }
    public string ExternalIdNumber { get; set; }
    public DateTime? Issued { get; set; }
    public string Notes { get; set; }
    public int DocumentFolder { get; set; }
    public bool IsInvoiceOrDeliveryNote { get; set; }
    public int? Vendor { get; set; }
    public bool SignedOnPaper { get; set; }
    public IEnumerable<int> Objects { get; set; }
    public IEnumerable<int> Licenses { get; set; }
    public IEnumerable<IAttachment> AttachmentsList { get; set; }
}
