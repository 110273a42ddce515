namespace Mimerex.WebApp.Models.SD.Portal;

/// <summary>
/// The portal's block of the person's entrusted assets, with whether assets or handover documents
/// wait for the person's confirmation and how many documents do.
/// </summary>
public partial class AssetBlockModel
{
    public AssetBlockModel(bool hasAnyUncheckedAssets, bool hasAnyUncheckedDocuments, int numberOfUncheckedDocuments)
        : base(PortalBlockType.Assets)
    {
        HasAnyUncheckedAssets = hasAnyUncheckedAssets;
        HasAnyUncheckedDocuments = hasAnyUncheckedDocuments;
        NumberOfUncheckedDocuments = numberOfUncheckedDocuments;
    }
}
