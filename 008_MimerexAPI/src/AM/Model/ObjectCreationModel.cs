namespace Mimerex.API.AM.Model;

/// <summary>
/// A request to create objects: Count copies of the object or template ObjectId under
/// ParentObjectId, or, for <see cref="NewObjectType.FromInvoice"/>, the lines of an invoice.
/// When TicketId is set, the new objects are recapped on that ticket.
/// </summary>
public class ObjectCreationModel
{
    public NewObjectType NewObjectType { get; set; }

    public int ObjectId { get; set; }

    public int? ParentObjectId { get; set; }

    public int Count { get; set; }

    public int? TicketId { get; set; }

    public List<int> ExcludeGeneratingPropertyKindIds { get; set; }

    public ObjectsToCreateFromInvoice InvoiceCreationModel { get; set; }
}
