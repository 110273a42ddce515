/*
 * Stores a received message from a content stream with its creation date, returning an int,
 * cancellable.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Rest.Api.Repositories.SD
{
    public interface IReceivedMessageRepository
    {
        Task<int> InsertAsync(Stream contentStream, DateTime createdDate, CancellationToken cancellationToken);
    }
}
