/*
 * Integer tallies per document type, returned by IAMDocumentRepository.GetDocumentsByTypeAsync for
 * telemetry.
 */
namespace Mimerex.Service.Models.Telemetry;

public class DocumentTypes
{
    public int Invoice { get; set; }
    public int TransferProtocol { get; set; }
    public int GeneralDocument { get; set; }
    public int Certificate { get; set; }
    public int LicenseAgreement { get; set; }
    public int Contract { get; set; }
    public int DeliveryNote { get; set; }
}
