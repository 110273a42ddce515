/*
 * Maps software license records and their per-object assignments between the database entities and
 * the web models, using Mapperly-generated partial methods. tblLicHist maps to a display model, to
 * an edit model and back from the edit model, and tblLicHistItem maps to and from the assignment
 * view model. The attributes hold the renames between the column-style names and the model names.
 * The private helpers below convert nullable ids to names or enums and unwrap the edit model's
 * date wrappers.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.AM.SoftwareLicenses;
using Mimerex.WebApp.ViewModels;
using Riok.Mapperly.Abstractions;
namespace Mimerex.WebApp.Mappers.AM;

[Mapper]
internal static partial class SoftwareLicenseMapper
{
    /// <summary>
    /// LicTypeId and LicKindId are each read twice: once through a helper that gives a display name
    /// and once through a helper that gives the matching enum value.
    /// </summary>
    [MapProperty(nameof(tblLicHist.txtActivationKey), nameof(SoftwareLicenseModel.ActivationKey))]
    [MapProperty(nameof(tblLicHist.AutoAssign), nameof(SoftwareLicenseModel.AutomaticAssignment))]
    [MapProperty(nameof(tblLicHist.txtDepartment), nameof(SoftwareLicenseModel.CostCenter))]
    [MapProperty(nameof(tblLicHist.LicenseCount), nameof(SoftwareLicenseModel.CountTotal))]
    [MapProperty(nameof(tblLicHist.intLicHistId), nameof(SoftwareLicenseModel.Id))]
    [MapProperty(nameof(tblLicHist.txtInventoryNum), nameof(SoftwareLicenseModel.InventoryNumber))]
    [MapProperty(nameof(tblLicHist.txtLicName), nameof(SoftwareLicenseModel.LicenseName))]
    [MapProperty(nameof(tblLicHist.LicTypeId), nameof(SoftwareLicenseModel.LicenseType), Use = nameof(GetLicenseTypeName))]
    [MapProperty(nameof(tblLicHist.LicTypeId), nameof(SoftwareLicenseModel.LicenseTypeEnum), Use = nameof(ToLicenseTypeEnum))]
    [MapProperty(nameof(tblLicHist.txtMemo), nameof(SoftwareLicenseModel.Note))]
    [MapProperty(nameof(tblLicHist.LicKindId), nameof(SoftwareLicenseModel.QuantityUnit), Use = nameof(GetLicenseModeName))]
    [MapProperty(nameof(tblLicHist.LicKindId), nameof(SoftwareLicenseModel.QuantityUnitEnum), Use = nameof(ToLicenseKind))]
    [MapProperty(nameof(tblLicHist.dteUpgradeTo), nameof(SoftwareLicenseModel.UpgradeTo))]
    [MapProperty(nameof(tblLicHist.IsValid), nameof(SoftwareLicenseModel.Valid))]
    [MapProperty(nameof(tblLicHist.dteDate), nameof(SoftwareLicenseModel.ValidFrom))]
    [MapProperty(nameof(tblLicHist.dteDateExpire), nameof(SoftwareLicenseModel.ValidTo))]
    public static partial SoftwareLicenseModel? ToSoftwareLicenseModel(this tblLicHist? source);

    /// <summary>
    /// ValidFrom is unwrapped to a non-nullable date, so a missing value is stored as
    /// default(DateTime). ValidTo and UpgradeSupportTo are unwrapped to nullable dates and stay
    /// null when they are empty.
    /// </summary>
    [MapProperty(nameof(SoftwareLicenseEditModel.AutomaticAssignment), nameof(tblLicHist.AutoAssign))]
    [MapProperty(nameof(SoftwareLicenseEditModel.AutomaticAssignmentFilter), nameof(tblLicHist.AutoAssignFilter))]
    [MapProperty(nameof(SoftwareLicenseEditModel.CoverComponents), nameof(tblLicHist.CoverPackPartsWithoutPackageInstalled))]
    [MapProperty(nameof(SoftwareLicenseEditModel.ValidFrom), nameof(tblLicHist.dteDate), Use = nameof(GetDateTimeValue))]
    [MapProperty(nameof(SoftwareLicenseEditModel.ValidTo), nameof(tblLicHist.dteDateExpire), Use = nameof(GetNullableDateTimeValue))]
    [MapProperty(nameof(SoftwareLicenseEditModel.UpgradeSupportTo), nameof(tblLicHist.dteUpgradeTo), Use = nameof(GetNullableDateTimeValue))]
    [MapProperty(nameof(SoftwareLicenseEditModel.Id), nameof(tblLicHist.intLicHistId))]
    [MapProperty(nameof(SoftwareLicenseEditModel.Quantity), nameof(tblLicHist.LicenseCount))]
    [MapProperty(nameof(SoftwareLicenseEditModel.QuantityUnitId), nameof(tblLicHist.LicKindId))]
    [MapProperty(nameof(SoftwareLicenseEditModel.LicenseTypeId), nameof(tblLicHist.LicTypeId))]
    [MapProperty(nameof(SoftwareLicenseEditModel.ProductId), nameof(tblLicHist.lintProductId))]
    [MapProperty(nameof(SoftwareLicenseEditModel.AllowMultipleAssigment), nameof(tblLicHist.MultiAssign))]
    [MapProperty(nameof(SoftwareLicenseEditModel.Organization), nameof(tblLicHist.OrganizationNodeId))]
    [MapProperty(nameof(SoftwareLicenseEditModel.ActivationKey), nameof(tblLicHist.txtActivationKey))]
    [MapProperty(nameof(SoftwareLicenseEditModel.CostCenter), nameof(tblLicHist.txtDepartment))]
    [MapProperty(nameof(SoftwareLicenseEditModel.InventoryNumber), nameof(tblLicHist.txtInventoryNum))]
    [MapProperty(nameof(SoftwareLicenseEditModel.Name), nameof(tblLicHist.txtLicName))]
    [MapProperty(nameof(SoftwareLicenseEditModel.Note), nameof(tblLicHist.txtMemo))]
    [MapProperty(nameof(SoftwareLicenseEditModel.LicenseIdExternal), nameof(tblLicHist.UId))]
    public static partial tblLicHist? ToTblLicHist(this SoftwareLicenseEditModel? source);

    /// <summary>
    /// These source members are ignored on purpose. Without these attributes, Mapperly reports them
    /// as unmapped, and none of them are carried into the edit model. That includes the item
    /// collection and the Has… flags.
    /// </summary>
    [MapperIgnoreSource(nameof(tblLicHist.txtKey))]
    [MapperIgnoreSource(nameof(tblLicHist.dteDateCreated))]
    [MapperIgnoreSource(nameof(tblLicHist.intUserId))]
    [MapperIgnoreSource(nameof(tblLicHist.txtUserName))]
    [MapperIgnoreSource(nameof(tblLicHist.OrganizationGroupId))]
    [MapperIgnoreSource(nameof(tblLicHist.Organization))]
    [MapperIgnoreSource(nameof(tblLicHist.Created))]
    [MapperIgnoreSource(nameof(tblLicHist.intGroupId))]
    [MapperIgnoreSource(nameof(tblLicHist.tblLicHistItems))]
    [MapperIgnoreSource(nameof(tblLicHist.HasActivationKeys))]
    [MapperIgnoreSource(nameof(tblLicHist.HasInventoryNumbers))]
    [MapperIgnoreSource(nameof(tblLicHist.HasCostCenters))]
    [MapperIgnoreSource(nameof(tblLicHist.HasMemos))]
    [MapProperty(nameof(tblLicHist.intLicHistId), nameof(SoftwareLicenseEditModel.Id))]
    [MapProperty(nameof(tblLicHist.txtLicName), nameof(SoftwareLicenseEditModel.Name))]
    [MapProperty(nameof(tblLicHist.txtMemo), nameof(SoftwareLicenseEditModel.Note))]
    [MapProperty(nameof(tblLicHist.LicenseCount), nameof(SoftwareLicenseEditModel.Quantity))]
    [MapProperty(nameof(tblLicHist.lintProductId), nameof(SoftwareLicenseEditModel.ProductId))]
    [MapProperty(nameof(tblLicHist.LicKindId), nameof(SoftwareLicenseEditModel.QuantityUnitId))]
    [MapProperty(nameof(tblLicHist.LicTypeId), nameof(SoftwareLicenseEditModel.LicenseTypeId))]
    [MapProperty(nameof(tblLicHist.OrganizationNodeId), nameof(SoftwareLicenseEditModel.Organization))]
    [MapProperty(nameof(tblLicHist.txtDepartment), nameof(SoftwareLicenseEditModel.CostCenter))]
    [MapProperty(nameof(tblLicHist.txtActivationKey), nameof(SoftwareLicenseEditModel.ActivationKey))]
    [MapProperty(nameof(tblLicHist.txtInventoryNum), nameof(SoftwareLicenseEditModel.InventoryNumber))]
    [MapProperty(nameof(tblLicHist.UId), nameof(SoftwareLicenseEditModel.LicenseIdExternal))]
    [MapProperty(nameof(tblLicHist.MultiAssign), nameof(SoftwareLicenseEditModel.AllowMultipleAssigment))]
    [MapProperty(nameof(tblLicHist.AutoAssign), nameof(SoftwareLicenseEditModel.AutomaticAssignment))]
    [MapProperty(nameof(tblLicHist.AutoAssignFilter), nameof(SoftwareLicenseEditModel.AutomaticAssignmentFilter))]
    [MapProperty(nameof(tblLicHist.CoverPackPartsWithoutPackageInstalled), nameof(SoftwareLicenseEditModel.CoverComponents))]
    public static partial SoftwareLicenseEditModel? ToSoftwareLicenseEditModel(this tblLicHist? source);

    /// <summary>
    /// Uses the same renames as ToTblLicHistItem below, so an assignment can be loaded into the
    /// view model and saved back without changing any field.
    /// </summary>
    [MapProperty(nameof(tblLicHistItem.lintLicHistId), nameof(AssignLicenseViewModel.LicenseId))]
    [MapProperty(nameof(tblLicHistItem.intLicHistItemId), nameof(AssignLicenseViewModel.AssignmentId))]
    [MapProperty(nameof(tblLicHistItem.NodeId), nameof(AssignLicenseViewModel.ObjectId))]
    [MapProperty(nameof(tblLicHistItem.LicensesCount), nameof(AssignLicenseViewModel.AssignedCountPerComputer))]
    [MapProperty(nameof(tblLicHistItem.txtDepartment), nameof(AssignLicenseViewModel.CostCenter))]
    [MapProperty(nameof(tblLicHistItem.txtInventoryNum), nameof(AssignLicenseViewModel.InventoryNumber))]
    [MapProperty(nameof(tblLicHistItem.txtMemo), nameof(AssignLicenseViewModel.Note))]
    public static partial AssignLicenseViewModel? ToAssignLicenseViewModel(this tblLicHistItem? source);

    /// <summary>
    /// Reverse of ToAssignLicenseViewModel. AssignmentId fills the item's own id, and LicenseId
    /// links the item to its parent license record.
    /// </summary>
    [MapProperty(nameof(AssignLicenseViewModel.AssignmentId), nameof(tblLicHistItem.intLicHistItemId))]
    [MapProperty(nameof(AssignLicenseViewModel.AssignedCountPerComputer), nameof(tblLicHistItem.LicensesCount))]
    [MapProperty(nameof(AssignLicenseViewModel.LicenseId), nameof(tblLicHistItem.lintLicHistId))]
    [MapProperty(nameof(AssignLicenseViewModel.ObjectId), nameof(tblLicHistItem.NodeId))]
    [MapProperty(nameof(AssignLicenseViewModel.CostCenter), nameof(tblLicHistItem.txtDepartment))]
    [MapProperty(nameof(AssignLicenseViewModel.InventoryNumber), nameof(tblLicHistItem.txtInventoryNum))]
    [MapProperty(nameof(AssignLicenseViewModel.Note), nameof(tblLicHistItem.txtMemo))]
    public static partial tblLicHistItem? ToTblLicHistItem(this AssignLicenseViewModel? source);

    /// <summary>
    /// A null type id is looked up as 0.
    /// </summary>
    private static string GetLicenseTypeName(int? typeId)
    {
        return SoftwareLicenseModel.GetLicenseTypeName(typeId ?? 0);
    }

    /// <summary>
    /// The cast accepts any int, including values with no named enum member, and passes it to the
    /// name lookup unchanged.
    /// </summary>
    private static string GetLicenseModeName(int kindId)
    {
        return SoftwareLicenseModel.GetLicenseModeName((tblLicHist.LicenseKind)kindId);
    }

    private static tblLicHist.LicenseKind ToLicenseKind(int kindId)
    {
        // Plain cast with no range check; undefined ids keep their number as the enum value.
        return (tblLicHist.LicenseKind)kindId;
    }

    private static tblLicHist.LicenseType ToLicenseTypeEnum(int? typeId)
    {
        // A null type id becomes the enum value whose number is 0.
        return (tblLicHist.LicenseType)(typeId ?? 0);
    }

    private static DateTime GetDateTimeValue(CustomDateTimeModel? model)
    {
        // A missing wrapper or a missing value gives default(DateTime), which is
        // DateTime.MinValue.
        return model?.Value ?? default;
    }

    private static DateTime? GetNullableDateTimeValue(CustomDateTimeModel? model)
    {
        // A missing wrapper gives null, so optional dates stay empty.
        return model?.Value;
    }
}
