namespace Mimerex.API.AM.Model;

/// <summary>
/// A license (or license item) with licenses still free to assign automatically: for which
/// product and centre, how many remain (-1 for unlimited), its filter and organization.
/// </summary>
public class AutoAssignedLicense
{
    public int LicHistId { get; set; }
    public int ItemId { get; set; }
    public string Centre { get; set; }
    public int Cnt { get; set; }
    public int ProductId { get; set; }
    public string AutoAssignFilter { get; set; }
    public string LicOrganization { get; set; }
}
