/*
 * Offers the license import both as an awaitable call with a token and as a synchronous call
 * without one.
 */
namespace Mimerex.API.AM.Service.Interfaces
{
    public interface IM365LicenseImportService
    {
        Task ImportLicesesAsync(CancellationToken cancellationToken);
        void RunImportLicenses();
    }
}
