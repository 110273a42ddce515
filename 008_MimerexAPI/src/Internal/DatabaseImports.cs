/*
 * Static facade over IDatabaseImportsService: each import runs through ActionInvoker for the given
 * locale id and returns nothing.
 */
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Internal;

public static class DatabaseImports
{
    public static void RiskManagementImport(int localeId)
    {
        ActionInvoker<IDatabaseImportsService>.InvokeAction(s => s.RiskManagementImport(localeId));
    }

    public static void ObjectRulesImport(int localeId)
    {
        ActionInvoker<IDatabaseImportsService>.InvokeAction(s => s.ObjectRulesImport(localeId));
    }
}
