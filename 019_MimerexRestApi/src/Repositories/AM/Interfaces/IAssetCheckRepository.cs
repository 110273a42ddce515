/*
 * Reports whether responsible users must confirm assets during checks.
 */
namespace Mimerex.RestApi.Repositories.AM.Interfaces
{
    public interface IAssetCheckRepository
    {
        bool IsAssetConfirmationByResponsibleUsersActive();
    }
}
