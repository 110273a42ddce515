/*
 * Record holding the root sections for the service catalog setup step and a flag telling whether
 * the service catalog is the default.
 */
namespace Mimerex.WebApp.ViewModels.Admin.InitialSetup.Sections;

using Models;

public record ServiceCatalog
{
    /// <summary>
    /// Defaults to an empty array, so RootSections is non-null unless an initializer sets it to
    /// null.
    /// </summary>
    private readonly IEnumerable<SectionListRecord> _rootSections = Array.Empty<SectionListRecord>();
    public IEnumerable<SectionListRecord> RootSections
    {
        get => _rootSections;
        init => _rootSections = value;
    }

    private bool _isServiceCatalogDefault;
    public bool IsServiceCatalogDefault
    {
        get => _isServiceCatalogDefault;
        set => _isServiceCatalogDefault = value;
    }
}
