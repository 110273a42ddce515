namespace Mimerex.API.AM.Model;

/// <summary>
/// A product installed on an object (computer), with the object's centre and how many of the
/// product's packages cover the installation.
/// </summary>
public class ProductInstallation
{
    public int ObjectId { get; set; }
    public int ProductId { get; set; }
    public string Centre { get; set; }
    public int CoverCnt { get; set; }
}
