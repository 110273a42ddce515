/*
 * Product data access: an asynchronous call that reassigns a product ID, and a synchronous lookup
 * by UID.
 */
using Mimerex.API.Common.Model.Database;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Repository.Interfaces
{
    public interface IProductRepository
    {
        /// <summary>
        /// Both IDs are plain ints, so swapping old and new still compiles.
        /// </summary>
        Task ChangeProductId(int oldProductId, int newProductId, CancellationToken cancellationToken);
        tblProduct GetByProductUID(int productUID);
    }
}
