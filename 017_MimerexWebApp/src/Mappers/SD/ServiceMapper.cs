using Riok.Mapperly.Abstractions;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.ViewModels.Admin.Service;
using Mimerex.WebApp.Models;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.WebApp.Mappers.SD;

/// <summary>
/// Mapper, ktoré prekladajú typy medzi WebApp vrstvou a databázovou / API vrstvou.
/// Používa Mapperly.
/// </summary>
[Mapper]
internal static partial class ServiceMapper
{
    #region LibraryIcon <-> ViewModel

    /// <summary>
    /// LibraryIcon -> ServiceIconViewModel
    /// Property <c>SystemIcon</c> je struct – mapuje sa priamo.
    /// </summary>
    public static partial ServiceIconViewModel? ToServiceIconViewModel(this LibraryIcon? source);

    /// <summary>
    /// Prenesie hodnoty zo ServiceIconViewModel do existujúcej LibraryIcon.
    /// </summary>
    private static partial void ApplyToLibraryIcon(this ServiceIconViewModel? source, LibraryIcon? target);

    /// <summary>
    /// ServiceIconViewModel -> LibraryIcon
    /// Property <c>SystemIcon</c> sa nemapuje.
    /// </summary>
    public static LibraryIcon ToLibraryIcon(this ServiceIconViewModel? source)
    {
        // The target is created here, so this method never returns null, even for a null source.
        // Members that ApplyToLibraryIcon leaves untouched, including SystemIcon, keep the
        // LibraryIcon defaults.
        var target = new LibraryIcon();
        // ApplyToLibraryIcon is private and fills an existing instance, so this method is the only
        // public way from the view model to a LibraryIcon.
        ApplyToLibraryIcon(source, target);
        return target;
    }

    #endregion

    #region SectionEditModel -> tHdSection

    /// <summary>
    /// SectionEditModel -> tHdSection
    /// </summary>
    public static partial Mimerex.API.Common.Model.Database.tHdSection? ToApiTHdSection(this SectionEditModel? source);

    #endregion

    #region ServiceChangeIconViewModel <-> SectionChangeIconViewModel

    /// <summary>
    /// ServiceChangeIconViewModel -> SectionChangeIconViewModel
    /// </summary>
    public static partial SectionChangeIconViewModel? ToSectionChangeIconViewModel(this ServiceChangeIconViewModel? source);

    /// <summary>
    /// SectionChangeIconViewModel -> ServiceChangeIconViewModel
    /// </summary>
    public static partial ServiceChangeIconViewModel? ToServiceChangeIconViewModel(this SectionChangeIconViewModel? source);

    #endregion
}
