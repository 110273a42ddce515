/*
 * Holds data models for confirming assets and documents. AssetConfirmationModel carries the
 * asset's identifying details, its comments and the source of the confirmation. It also has
 * computed flags that report whether the template of the asset's class includes each optional
 * field.
 */
using Mimerex.API.AM;
using Mimerex.API.Common.Model.Database;
using System;

namespace Mimerex.WebApp.Models.AssetConfirmation;

public class AssetConfirmationModel
{
    /// <summary>
    /// Explicit values 1–3, so 0 is not a valid status.
    /// </summary>
    public enum AssignmentStatusIds
    {
        Pending = 1,
        Accepted = 2,
        Rejected = 3,
    }

    public int NodeId { get; set; }

    public string Name { get; set; }

    public string InventoryNumber { get; set; }

    public string SerialNumber { get; set; }

    public string AssetNumber { get; set; }

    public int ImgId { get; set; }

    public string AssignmentComment { get; set; }

    public string Note { get; set; }

    public string ReasonForNotFoundAsset { get; set; }

    public bool IsEntrusted { get; set; }

    public bool IsFromAssetCheck { get; set; }

    public bool IsFromAssignment { get; set; }

    public int ClassId { get; set; }
    /// <summary>
    /// Each HasTemplate flag calls ObjectProperty.TemplateContains with ClassId on every read and
    /// is not cached, so ClassId has to be set before these flags are read.
    /// </summary>
    public bool HasTemplateInventoryNumber => ObjectProperty.TemplateContains(ClassId, tblKind.KindCode.IdAssetInventoryCode);
    public bool HasTemplateSerialNumber => ObjectProperty.TemplateContains(ClassId, tblKind.KindCode.IdAssetSerialNumber);
    public bool HasTemplateAssetNumber => ObjectProperty.TemplateContains(ClassId, tblKind.KindCode.IdAssetNumberKind);
    public bool HasTemplateNoteForAdministrator => ObjectProperty.TemplateContains(ClassId, tblKind.KindCode.IdAssetAdminNote);
    public bool HasTemplateReasonForNotBeingFound => ObjectProperty.TemplateContains(ClassId, tblKind.KindCode.IdNotFoundAssetReason);
}

/// <summary>
/// Both members are required, so an object initializer must set ObjectId and TransferorId.
/// </summary>
public record AssetTransferorModel
 {
    public required int ObjectId { get; set; }
    public required int TransferorId { get; set; }
}

public class DocumentConfirmationModel
{
    public int Id { get; set; }

    public int AMDocumentId { get; set; }

    public DateTime Published { get; set; }

    public string Name { get; set; }
}
