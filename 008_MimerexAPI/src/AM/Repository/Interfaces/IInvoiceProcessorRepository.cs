/*
 * Loads invoice templates asynchronously, given a list of property names; the cancellation token
 * is optional.
 */
using Mimerex.API.AM.Model;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.AM.Repository.Interfaces;

public interface IInvoiceProcessorRepository
{
    Task<IEnumerable<InvoiceTemplate>> GetInvoiceTemplatesAsync(List<string> withTheseProperties, CancellationToken cancellationToken = default);
}
