/*
 * Gives a protocol count per user node and a heading string for a locale id.
 */
namespace Mimerex.WebApp.Service.AM.Interfaces
{
    public interface IMyDocumentsService
    {
        int GetUserProtocolsCount(int userNodeId);
        string GetLocalizedHeading(int localeId);
    }
}
