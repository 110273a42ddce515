namespace Mimerex.API.AM.Model;

/// <summary>
/// tblDocument.TransferConfirmTypeId: how the document was confirmed (table TransferConfirmType).
/// </summary>
public enum TransferConfirmType
{
    SignedOnPaper = 1,
    // The web app's document form names the same row so.
    PaperSignature = SignedOnPaper
}
