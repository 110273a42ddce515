using Riok.Mapperly.Abstractions;
using Mimerex.WebApp.Models.Slas;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.WebApp.Mappers.SD;

/// <summary>
/// Mapper medzi WebApp modelmi SLA a API/DB modelmi.
/// </summary>
[Mapper]
internal static partial class SlaMapper
{
    #region SlaEditModel -> tSla

    /// <summary>
    /// SlaEditModel -> tSla
    /// </summary>
    public static partial Mimerex.API.Common.Model.Database.tSla? ToApiSla(this SlaEditModel? source);

    #endregion

    #region EditSlaRightsModel -> EditSlaRightsUserOrRoleModel

    /// <summary>
    /// EditSlaRightsModel -> EditSlaRightsUserOrRoleModel
    /// Parent zdielané properties (SectionRightsMemberId, SectionIds, PersonsIds, RolesIds, IsPerson, Type)
    /// su rovnaké typy, Mapperly vygeneruje priame priradenia.
    /// </summary>
    public static partial EditSlaRightsUserOrRoleModel? ToEditSlaRightsUserOrRoleModel(this EditSlaRightsModel? source);

    #endregion
}
