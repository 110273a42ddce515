namespace Mimerex.API.AM.Model;

/// <summary>
/// Names for messages about a relation between two licences: the relation type's begin and end
/// names and the two licences' names (LicenseRepository.GetRelationNames).
/// </summary>
public class LicenseRelationModel
{
    /// <summary>LicHistRelationType.BeginName.</summary>
    public string BeginRelationName { get; set; }

    /// <summary>LicHistRelationType.EndName.</summary>
    public string EndRelationName { get; set; }

    /// <summary>"BeginName - EndName".</summary>
    public string RelationFullName { get; set; }

    /// <summary>tblLicHist.txtLicName of the begin licence.</summary>
    public string BeginLicHistName { get; set; }

    /// <summary>tblLicHist.txtLicName of the end licence.</summary>
    public string EndLicHistName { get; set; }
}
