namespace Mimerex.API.AM.Model;

/// <summary>
/// How many documents there are of each document type (type ids 1 to 7).
/// </summary>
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
