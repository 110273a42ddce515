/*
 * Declares a cancellable insert of a message from a content stream and creation date, returning an
 * int.
 */
namespace Mimerex.RestApi.Repositories.SD.Interfaces;

public interface IReceivedMessageRepository
{
    Task<int> InsertAsync(Stream contentStream, DateTime createdDate, CancellationToken cancellationToken);    
}
