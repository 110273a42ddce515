/*
 * Converts between database rows for property definitions ("kinds"), admin-side models and view
 * models, with Mapperly generating every partial method body at compile time. The usual flow is
 * tblKind to a detail or edit model, then model to view model for display, and back from view
 * model to model when a form is posted. Security settings take a separate path: the edit model
 * becomes a KindRight, and a KindRight is copied back onto an existing edit model. The private
 * helpers at the end give the generator conversions for bool, byte?, int and string members.
 */
using Riok.Mapperly.Abstractions;

using Mimerex.API.Common.Model.Database;

using Mimerex.WebApp.Models.Admin.PropertyDefinitions;
using static Mimerex.WebApp.Models.Database.tblDict;

using Mimerex.WebApp.ViewModels.Admin;


namespace Mimerex.WebApp.Mappers.AM;

[Mapper]
internal static partial class PropertyDefinitionMapper
{
    /// <summary>
    /// Four tblKind columns are renamed onto the detail model; Mapperly matches any other members
    /// by name, and a null tblKind gives a null model.
    /// </summary>
    [MapProperty(nameof(tblKind.intKindId), nameof(PropertyDefinitionDetailModel.KindId))]
    [MapProperty(nameof(tblKind.txtName), nameof(PropertyDefinitionDetailModel.PropertyName))]
    [MapProperty(nameof(tblKind.bSelectOnly), nameof(PropertyDefinitionDetailModel.SelectionOnly))]
    [MapProperty(nameof(tblKind.lintValueKindId), nameof(PropertyDefinitionDetailModel.ValueListOfAnotherKindId))]
    public static partial PropertyDefinitionDetailModel? ToPropertyDefinitionDetailModel(this tblKind? source);

    /// <summary>
    /// This pair is inverse, so a detail model survives a round trip through its view model;
    /// Precision is mapped explicitly in both directions.
    /// </summary>
    [MapProperty(nameof(PropertyDefinitionDetailModel.Precision), nameof(PropertyDefinitionDetailViewModel.Precision))]
    public static partial PropertyDefinitionDetailViewModel? ToPropertyDefinitionDetailViewModel(this PropertyDefinitionDetailModel? source);

    [MapProperty(nameof(PropertyDefinitionDetailViewModel.Precision), nameof(PropertyDefinitionDetailModel.Precision))]
    public static partial PropertyDefinitionDetailModel? ToPropertyDefinitionDetailModel(this PropertyDefinitionDetailViewModel? source);

    /// <summary>
    /// Seven columns feed the edit model under different names, such as bolGlobalScope becoming
    /// Global and CleanValueByCopying becoming DeleteWhenCopying.
    /// </summary>
    [MapProperty(nameof(tblKind.intKindId), nameof(PropertyDefinitionEditModel.Id))]
    [MapProperty(nameof(tblKind.txtName), nameof(PropertyDefinitionEditModel.Name))]
    [MapProperty(nameof(tblKind.intOrder), nameof(PropertyDefinitionEditModel.Order))]
    [MapProperty(nameof(tblKind.bolGlobalScope), nameof(PropertyDefinitionEditModel.Global))]
    [MapProperty(nameof(tblKind.bolUnique), nameof(PropertyDefinitionEditModel.Unique))]
    [MapProperty(nameof(tblKind.CleanValueByCopying), nameof(PropertyDefinitionEditModel.DeleteWhenCopying))]
    [MapProperty(nameof(tblKind.KindDataTypeId), nameof(PropertyDefinitionEditModel.DataTypeId))]
    public static partial PropertyDefinitionEditModel? ToPropertyDefinitionEditModel(this tblKind? source);

    /// <summary>
    /// Id, Inherit and FromTemplate are declared explicitly here and in the reverse mapping below,
    /// so both directions carry them.
    /// </summary>
    [MapProperty(nameof(PropertyDefinitionEditModel.Id), nameof(PropertyDefinitionEditViewModel.Id))]
    [MapProperty(nameof(PropertyDefinitionEditModel.Inherit), nameof(PropertyDefinitionEditViewModel.Inherit))]
    [MapProperty(nameof(PropertyDefinitionEditModel.FromTemplate), nameof(PropertyDefinitionEditViewModel.FromTemplate))]
    public static partial PropertyDefinitionEditViewModel? ToPropertyDefinitionEditViewModel(this PropertyDefinitionEditModel? source);

    [MapProperty(nameof(PropertyDefinitionEditViewModel.Id), nameof(PropertyDefinitionEditModel.Id))]
    [MapProperty(nameof(PropertyDefinitionEditViewModel.Inherit), nameof(PropertyDefinitionEditModel.Inherit))]
    [MapProperty(nameof(PropertyDefinitionEditViewModel.FromTemplate), nameof(PropertyDefinitionEditModel.FromTemplate))]
    public static partial PropertyDefinitionEditModel? ToPropertyDefinitionEditModel(this PropertyDefinitionEditViewModel? source);

    /// <summary>
    /// With no attributes, each of the three security mappings copies only the members whose names
    /// match on both sides.
    /// </summary>
    public static partial PropertyDefinitionSecurityViewModel? ToPropertyDefinitionSecurityViewModel(this PropertyDefinitionSecurityModel? source);

    public static partial EditPropertyDefinitionSecurityViewModel? ToEditPropertyDefinitionSecurityViewModel(this EditPropertyDefinitionSecurityModel? source);

    public static partial EditPropertyDefinitionSecurityModel? ToEditPropertyDefinitionSecurityModel(this EditPropertyDefinitionSecurityViewModel? source);

    /// <summary>
    /// Only ClassId, CanModify and CanRead are declared; when a side differs in type, such as a
    /// bool flag against KindRight's int columns, Mapperly uses the helpers below.
    /// </summary>
    [MapProperty(nameof(EditPropertyDefinitionSecurityModel.ClassId), nameof(KindRight.ClassId))]
    [MapProperty(nameof(EditPropertyDefinitionSecurityModel.CanModify), nameof(KindRight.CanModify))]
    [MapProperty(nameof(EditPropertyDefinitionSecurityModel.CanRead), nameof(KindRight.CanRead))]
    public static partial KindRight? ToKindRight(this EditPropertyDefinitionSecurityModel? source);

    /// <summary>
    /// The void signature makes Mapperly write onto the given target instead of creating one. Each
    /// ignored KindRight member has no counterpart on the edit model, so only members with matching
    /// names are copied.
    /// </summary>
    [MapperIgnoreSource(nameof(KindRight.ADGroupName))]
    [MapperIgnoreSource(nameof(KindRight.KindRightId))]
    [MapperIgnoreSource(nameof(KindRight.RoleAccessLevel))]
    [MapperIgnoreSource(nameof(KindRight.RoleType))]
    [MapperIgnoreSource(nameof(KindRight.TextTypeSearchOperatorId))]
    [MapperIgnoreSource(nameof(KindRight.txtRoleName))]
    [MapperIgnoreSource(nameof(KindRight.bolApproveReserveResolve))]
    [MapperIgnoreSource(nameof(KindRight.bolMyRequestsWithPriorityCanSelect))]
    [MapperIgnoreSource(nameof(KindRight.intWorkGroupType))]
    [MapperIgnoreSource(nameof(KindRight.KindDataType))]
    [MapperIgnoreSource(nameof(KindRight.Order))]
    [MapperIgnoreSource(nameof(KindRight.PrecisionOrEditorHeight))]
    [MapperIgnoreSource(nameof(KindRight.ReadOnlyInForm))]
    [MapperIgnoreSource(nameof(KindRight.RequiredGlobalRole))]
    [MapperIgnoreSource(nameof(KindRight.RequiredGlobalRoleId))]
    [MapperIgnoreSource(nameof(KindRight.RequiredGlobalRoleName))]
    [MapperIgnoreSource(nameof(KindRight.RequiredKind))]
    [MapperIgnoreSource(nameof(KindRight.RequiredKindId))]
    [MapperIgnoreSource(nameof(KindRight.RequiredKindName))]
    [MapperIgnoreSource(nameof(KindRight.RequiredRoleClass))]
    [MapperIgnoreSource(nameof(KindRight.RequiredRoleClassId))]
    [MapperIgnoreSource(nameof(KindRight.RequiredRoleClassName))]
    [MapperIgnoreSource(nameof(KindRight.RequiredRoleInClass))]
    [MapperIgnoreSource(nameof(KindRight.RequiredRoleInClassId))]
    [MapperIgnoreSource(nameof(KindRight.RequiredRoleInClassName))]
    [MapperIgnoreSource(nameof(KindRight.RequiredRoleOption))]
    [MapperIgnoreSource(nameof(KindRight.RuleActionLog))]
    [MapperIgnoreSource(nameof(KindRight.RuleApplyFrom))]
    [MapperIgnoreSource(nameof(KindRight.RuleDescription))]
    [MapperIgnoreSource(nameof(KindRight.RuleId))]
    [MapperIgnoreSource(nameof(KindRight.SelectOnly))]
    [MapperIgnoreSource(nameof(KindRight.SortText))]
    [MapperIgnoreSource(nameof(KindRight.SystemCodeIdentifier))]
    [MapperIgnoreSource(nameof(KindRight.TypeSearchCountChars))]
    [MapperIgnoreSource(nameof(KindRight.ValueKindIdMimerexWorkGroup))]
    [MapperIgnoreSource(nameof(KindRight.ValueList))]
    public static partial void ApplyKindRight(this KindRight? source, EditPropertyDefinitionSecurityModel target);

    /// <summary>
    /// The required-class lists are mapped explicitly in both this method and its reverse.
    /// </summary>
    [MapProperty(nameof(PropertyDefinitionValueCheckModel.RequiredClasses), nameof(PropertyDefinitionValueCheckViewModel.RequiredClasses))]
    [MapProperty(nameof(PropertyDefinitionValueCheckModel.RequiredClassesSuggests), nameof(PropertyDefinitionValueCheckViewModel.RequiredClassesSuggests))]
    public static partial PropertyDefinitionValueCheckViewModel? ToPropertyDefinitionValueCheckViewModel(this PropertyDefinitionValueCheckModel? source);

    [MapProperty(nameof(PropertyDefinitionValueCheckViewModel.RequiredClasses), nameof(PropertyDefinitionValueCheckModel.RequiredClasses))]
    [MapProperty(nameof(PropertyDefinitionValueCheckViewModel.RequiredClassesSuggests), nameof(PropertyDefinitionValueCheckModel.RequiredClassesSuggests))]
    public static partial PropertyDefinitionValueCheckModel? ToPropertyDefinitionValueCheckModel(this PropertyDefinitionValueCheckViewModel? source);

    /// <summary>
    /// Both value-list mappings rely entirely on matching member names.
    /// </summary>
    public static partial PropertyDefinitionValueListViewModel? ToPropertyDefinitionValueListViewModel(this PropertyDefinitionValueListModel? source);

    public static partial PropertyDefinitionValueListModel? ToPropertyDefinitionValueListModel(this PropertyDefinitionValueListViewModel? source);

    /// <summary>
    /// Id, Name and IconId are mapped explicitly in both directions between list items and
    /// suggestion entries.
    /// </summary>
    [MapProperty(nameof(ObjectKindListItem.Id), nameof(SuggestDictModel.Id))]
    [MapProperty(nameof(ObjectKindListItem.Name), nameof(SuggestDictModel.Name))]
    [MapProperty(nameof(ObjectKindListItem.IconId), nameof(SuggestDictModel.IconId))]
    public static partial SuggestDictModel? ToSuggestDictModel(this ObjectKindListItem? source);

    [MapProperty(nameof(SuggestDictModel.Id), nameof(ObjectKindListItem.Id))]
    [MapProperty(nameof(SuggestDictModel.Name), nameof(ObjectKindListItem.Name))]
    [MapProperty(nameof(SuggestDictModel.IconId), nameof(ObjectKindListItem.IconId))]
    public static partial ObjectKindListItem? ToObjectKindListItem(this SuggestDictModel? source);

    /// <summary>
    /// Select keeps the source order and applies ToSuggestDictModel to each item, so a null item
    /// gives a null entry. An empty list gives an empty list, and a null list makes Select throw
    /// ArgumentNullException.
    /// </summary>
    public static List<SuggestDictModel?> ToSuggestDictModelList(this List<ObjectKindListItem> source)
    {
        return source.Select(ToSuggestDictModel).ToList();
    }

    /// <summary>
    /// This helper never returns null: true gives 1 and false gives 0.
    /// </summary>
    private static byte? BoolToByteNullable(bool value)
    {
        return (byte)(value ? 1 : 0);
    }

    /// <summary>
    /// Both null and 0 give false, and any other value, for example 2, gives true. A null byte
    /// therefore comes back as 0 after a round trip through BoolToByteNullable.
    /// </summary>
    private static bool ByteNullableToBool(byte? value)
    {
        return value.HasValue && value.Value != 0;
    }

    /// <summary>
    /// This helper is the inverse of IntToBool for values 0 and 1. IntToBool treats any non-zero
    /// int, such as -1, as true, so that value comes back as 1.
    /// </summary>
    private static int BoolToInt(bool value)
    {
        return value ? 1 : 0;
    }

    /// <summary>KindRight keeps its read and modify flags (bit columns) as ints.</summary>
    private static bool IntToBool(int value)
    {
        return value != 0;
    }

    /// <summary>
    /// A null int gives a null string, and 42 gives "42".
    /// </summary>
    private static string? NullableIntToString(int? value)
    {
        return value?.ToString();
    }

    private static int? StringToNullableInt(string? value)
    {
        // TryParse fails on null, empty text, "abc", "1.5" and values outside the int range such
        // as "3000000000", and each of these gives null instead of throwing. Surrounding
        // whitespace is allowed, so " 42 " gives 42.
        if (int.TryParse(value, out int result))
        {
            return result;
        }

        return null;
    }
}
