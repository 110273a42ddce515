/*
 * Processes one MyMailMessageModel for a tHdSection, the value type that the reader services
 * return.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Service.Models.Common.Email;
using System.Threading.Tasks;
using System.Threading;

namespace Mimerex.Service.Services.Interfaces
{
    public interface IMessageService
    {
        Task ProcessReceivedAsync(MyMailMessageModel oMailMessage, tHdSection section, CancellationToken cancellationToken);
    }
}
