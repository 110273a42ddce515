/*
 * Runs the object rules import and the risk management import for a given locale id.
 */
namespace Mimerex.API.Common.Service.Interfaces;

public interface IDatabaseImportsService
{
    public void ObjectRulesImport(int localeId);
    public void RiskManagementImport(int localeId);
}
