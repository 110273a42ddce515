/*
 * Asynchronous list of article ids for vector calculation, sized by a count argument.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Repository.Interfaces
{
  internal interface IKnowledgeBaseRepository
  {
    Task<IEnumerable<int>> GetArticlesToCalculateVectorsAsync(int count, CancellationToken cancellationToken);
  }
}
