namespace Mimerex.API.AM.Model;

/// <summary>
/// One object of a remove request whose parent is not in the same request
/// (ObjectRepository.GetIndependentObjects), with what may block its removal.
/// </summary>
public class ObjectRemoveModel
{
    public int ObjectId { get; set; }

    public string Name { get; set; }

    /// <summary>Some other object names this object as PersonResponsibleForAsset.</summary>
    public bool IsResponsible { get; set; }

    /// <summary>The object has a responsible person other than itself.</summary>
    public bool HasPersonResponsible { get; set; }

    public bool IsInTrash { get; set; }

    /// <summary>The object (an organization) is used in licence history (tblLicHist).</summary>
    public bool IsUsedOnLicense { get; set; }

    public bool IsTemplate { get; set; }

    public int ClassId { get; set; }
}
