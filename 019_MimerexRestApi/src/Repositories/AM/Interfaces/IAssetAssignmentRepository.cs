/*
 * Reports whether assigned assets need a reception confirmation.
 */
namespace Mimerex.RestApi.Repositories.AM.Interfaces
{
    public interface IAssetAssignmentRepository
    {
        bool IsReceptionConfirmationRequired();
    }
}
