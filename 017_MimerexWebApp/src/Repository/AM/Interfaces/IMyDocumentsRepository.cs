/*
 * Counts a user's protocols and fetches a localized heading for a locale id.
 */
namespace Mimerex.WebApp.Repository.AM.Interfaces
{
    public interface IMyDocumentsRepository
    {
        int GetUserProtocolsCount(int userNodeId);
        string GetLocalizedHeading(int localeId);
    }
}
