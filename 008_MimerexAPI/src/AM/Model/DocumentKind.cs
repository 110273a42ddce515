namespace Mimerex.API.AM.Model;

/// <summary>
/// tblDocument.lintDocumentKindId.
/// </summary>
public enum DocumentKind
{
    SoftwareLicense = 4
}
