/*
 * Lets mail client wrappers such as ImapClient, EwsClient and GraphApiClient be disconnected and
 * disposed through one type.
 */
namespace Mimerex.Service.Models.EmailClient
{
    public interface IEmailClient: System.IDisposable
    {
        void Disconnect();
    }
}
