namespace Mimerex.Service.Services.Interfaces
{
    /// <summary>
    /// Interface for database service operations related to Mimerex tenants.
    /// </summary>
    public interface IDbService
    {
        /// <summary>
        /// Checks the database version for the current tenant.
        /// </summary>
        void CheckVersion();
    }
}
