/*
 * Calls to an external software-library web service; each is asynchronous, cancellable and returns
 * an int.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Services.Interfaces
{
    public interface ISwLibWsExternalService
    {
        /// <summary>
        /// Sends the attachment as a file name plus raw bytes, along with an informMe flag.
        /// </summary>
        Task<int> AddProducts(string email, string license, string reginfo, string attachmentName, byte[] attachment, bool informMe, CancellationToken cancellationToken);
        Task<int> AddProduct(string name, string producer, string language, string productType, string license, string email, CancellationToken cancellationToken);
        /// <summary>
        /// Takes the same attachment name, bytes and informMe shape as AddProducts.
        /// </summary>
        Task<int> ReportSwScanIssue(string email, string comments, string attachmentName, byte[] attachment, bool informMe, CancellationToken cancellationToken);
        Task<int> GetStandardProductUID(int requestUID, string license, CancellationToken cancellationToken);
        Task<int> RegisterDownload(string license, string organization, string version, CancellationToken cancellationToken);
        /// <summary>
        /// Language is passed as a numeric langId, unlike the language string in AddProduct.
        /// </summary>
        Task<int> RegisterCustomer(string organization, string databaseName, string version, int langId, CancellationToken cancellationToken);
    }
}
