/*
 * Mixes synchronous readers and writers with asynchronous bulk update steps for software library
 * data. The Update*Async members take a list plus a certifiedBy string and return Task<bool>. The
 * substitute, refresh, statistics and planning steps take only a token and also report a bool.
 * Sequence readers are synchronous, while the per-object queries are asynchronous and keyed by an
 * int objectId.
 */
using Mimerex.API.AM.Model.SwLibrary;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Repository.Interfaces
{
    public interface ISwLibRepository
    {
        /// <summary>
        /// Takes a non-nullable DateTime, while GetDatabaseSwLibDate returns DateTime?, so reads
        /// must allow for null even though this setter only accepts a value.
        /// </summary>
        void SetDatabaseSwLibDate(DateTime swlibDate);
        /// <summary>
        /// The explicit public modifier matches the default for interface members, so it has no
        /// extra effect.
        /// </summary>
        public bool IsEvaluationAllDetectionsAfterDownloadEnabled();
        Task<bool> UpdateCompaniesAsync(List<SwLibCompany> list, string certifiedBy, CancellationToken token);
        Task<bool> UpdateProductsAsync(List<SwLibProduct> list, string certifiedBy, CancellationToken token);
        Task<bool> UpdateProductPacksAsync(List<SwLibProductPack> list, string certifiedBy, CancellationToken token);
        Task<bool> SubstituteProductsAsync(CancellationToken token);
        Task<bool> UpdateRegImagesAsync(List<SwLibRegImage> list, string certifiedBy, CancellationToken token);
        Task<bool> UpdateFileImagesAsync(List<SwLibFileImage> list, string certifiedBy, CancellationToken token);
        Task<bool> RefreshLicProductCoverageAsync(CancellationToken token);
        Task<bool> RefreshLicTrialAsync(CancellationToken token);
        Task<bool> UpdateStatisticsForSwLibTablesAsync(CancellationToken token);
        Task<bool> PlanAllSwDetectionEvaluationAsync(CancellationToken token);

        IEnumerable<SwLibCompany> GetCompanies();
        IEnumerable<SwLibProduct> GetProducts();
        IEnumerable<SwLibProductPack> GetProductPacks();
        IEnumerable<SwLibRegImage> GetRegImages();
        /// <summary>
        /// onlyKey defaults to false, so a call without an argument behaves as if false were
        /// passed.
        /// </summary>
        IEnumerable<SwLibFileImage> GetFileImages(bool onlyKey = false);
        DateTime? GetDatabaseSwLibDate();
        /// <summary>
        /// The only insert member here; it is synchronous and returns nothing.
        /// </summary>
        void InsertSwLibAddUnknownRequest(tSwLibAddUnknown swLibAddUnknown);
        string GetSwLibSendContactEmail();
        /// <summary>
        /// Returns Task&lt;int&gt;, so it must be awaited like the other Task members even without
        /// the Async suffix.
        /// </summary>
        Task<int> GetAutosendRequestCount(CancellationToken cancellationToken);

        Task<IEnumerable<tblRegUninstall>> GetUnknownRegisters(IEnumerable<string> productNames, CancellationToken cancellationToken);
        Task<IEnumerable<SwRegistryRow>> GetAllRegistersByObjectIdAsync(int objectId, CancellationToken cancellationToken);
        Task<IEnumerable<SwFileRow>> GetAllFilesByObjectIdAsync(int objectId, CancellationToken cancellationToken);
        Task<IEnumerable<SwRegistryValue>> GetRegistryValuesByObjectIdAsync(int objectId, CancellationToken cancellationToken);
        /// <summary>
        /// Returns one SwOsVersionInfoRow per objectId rather than a sequence.
        /// </summary>
        Task<SwOsVersionInfoRow> GetOsVersionInfoByObjectIdAsync(int objectId, CancellationToken cancellationToken);
        /// <summary>
        /// Synchronous check keyed by the same int objectId as the asynchronous per-object queries
        /// above.
        /// </summary>
        bool HasScan(int objectId);
    }
}
