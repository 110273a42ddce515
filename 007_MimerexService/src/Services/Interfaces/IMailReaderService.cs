using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Services.Interfaces
{
  public interface IMailReaderService
  {
    /// <summary>
    /// Read incoming emails
    /// </summary>
    /// <returns>Error message, null if succeded</returns>
    Task<string> ReadAsync(CancellationToken cancellationToken);
  }
}
