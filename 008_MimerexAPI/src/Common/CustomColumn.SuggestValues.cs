using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Common;
/// <summary>
/// The suggestions of a custom column's values (the REST API's column route), through ActionInvoker
/// like the other members.
/// </summary>
public static partial class CustomColumn
{
    public static IEnumerable<vColumnValueLoc> SuggestValues(int id, int? sectionId, string sample, int localeId, int maxResults = 100)
    {
        return ActionInvoker<ICustomColumnsService>.InvokeAction(Service => Service.SuggestValues(id, sectionId, sample, localeId, maxResults));
    }
}
