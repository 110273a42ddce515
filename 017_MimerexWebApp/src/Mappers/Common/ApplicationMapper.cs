/*
 * Converts application data between the XML package model, the database App entity, the admin
 * models and the admin view models, using Mapperly to generate most method bodies at compile time.
 * The hand-written helpers feed those generated methods: one stores package settings as JSON, and
 * four reduce a script collection to the detail view's flags and name list. Advanced settings are
 * deliberately left unset on the detail view.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models.Admin.Applications;
using Mimerex.WebApp.ViewModels.Admin.Applications;
using Riok.Mapperly.Abstractions;

namespace Mimerex.WebApp.Mappers.Common;

[Mapper(
    PropertyNameMappingStrategy = PropertyNameMappingStrategy.CaseInsensitive)]
internal static partial class ApplicationMapper
{
    /// <summary>
    /// Mapperly generates the body at compile time and matches member names case-insensitively, so
    /// a renamed property on either side silently stops being copied. The package's settings are
    /// stored as JSON (SerializeAdvancedSettings), as the import reads them.
    /// </summary>
    [MapProperty(nameof(ApplicationXmlModel.AdvancedSettings), nameof(App.AdvancedSettings), Use = nameof(SerializeAdvancedSettings))]
    public static partial App ToApp(this ApplicationXmlModel source);

    private static string SerializeAdvancedSettings(SettingsXmlModel[]? settings)
    {
        // Null and empty arrays both give null rather than "[]", so a package with no settings
        // stores nothing; a single setting serializes to a one-element JSON array.
        return settings is { Length: > 0 }
            ? System.Text.Json.JsonSerializer.Serialize(settings)
            : null;
    }

    /// <summary>
    /// The three plain mappings copy only members whose names match case-insensitively; no
    /// converters are applied.
    /// </summary>
    public static partial AppModel ToAppModel(this App source);

    public static partial EditAppViewModel ToEditAppViewModel(this App source);

    public static partial App ToApp(this EditAppViewModel source);

    /// <summary>
    /// The same Scripts collection is passed separately to four helpers, each producing one target
    /// member of the detail view.
    /// </summary>
    [MapProperty(nameof(AppModel.Scripts), nameof(AppDetailViewModel.IsCompilable), Use = nameof(MapIsCompilable))]
    [MapProperty(nameof(AppModel.Scripts), nameof(AppDetailViewModel.IsCertified), Use = nameof(MapIsCertified))]
    [MapProperty(nameof(AppModel.Scripts), nameof(AppDetailViewModel.Warning), Use = nameof(MapHasWarning))]
    [MapProperty(nameof(AppModel.Scripts), nameof(AppDetailViewModel.Scripts), Use = nameof(MapScriptNames))]
    [MapPropertyFromSource(nameof(AppDetailViewModel.AdvancedSettings), Use = nameof(IgnoreAdvancedSettings))]
    public static partial AppDetailViewModel ToAppDetailViewModel(this AppModel source);

    private static List<string> MapScriptNames(IEnumerable<Script> scripts)
    {
        // Names keep the script order, and duplicate names are kept.
        return scripts.Select(s => s.Name).ToList();
    }

    private static bool MapIsCompilable(IEnumerable<Script> scripts)
    {
        // All returns true on an empty collection, so an app with no scripts is reported as
        // compilable.
        return scripts.All(x => x.IsCompilable);
    }

    private static bool MapIsCertified(IEnumerable<Script> scripts)
    {
        // Any non-empty Codesign on a single script makes the whole app certified; with no scripts
        // the result is false.
        return scripts.Any(script => !string.IsNullOrEmpty(script.Codesign));
    }

    private static bool MapHasWarning(IEnumerable<Script> scripts)
    {
        return scripts.Any(script => script.Warning);
    }

    /// <summary>
    /// Always yields null, whatever the source holds, so the detail view never carries advanced
    /// settings.
    /// </summary>
    private static List<AdvancedSetting>? IgnoreAdvancedSettings(AppModel source)
    {
        return null;
    }
}
