namespace Mimerex.API.AM.Model;

/// <summary>
/// tblDocument.TransferConfirmTypeId: how the document was confirmed (table TransferConfirmType).
/// </summary>
public enum TransferConfirmType
{
    SignedOnPaper = 1
}
