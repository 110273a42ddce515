using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Common;

public static partial class DbProperty
{
    public static bool ServiceDesk_MoveToService_RequireMandatoryFields
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.ServiceDesk_MoveToService_RequireMandatoryFields.Value);
    }

    public static bool WebApp_KeepValuesOnSectionChange
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_KeepValuesOnSectionChange.Value);
    }

    /// <summary>The tickets grid's optimisation settings, as JSON (OptimizeSettings reads them).</summary>
    public static string WebApp_TicketsGrid_OptimizeSettings
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_TicketsGrid_OptimizeSettings.Value);
    }
}
