/*
 * Asynchronous, cancellable count of risk management relation types.
 */
namespace Mimerex.Service.Repository;

internal interface IObjectRelationRepository
{
    Task<int> GetRiskManagementRelationTypesCountAsync(CancellationToken cancellationToken);
}
