namespace Mimerex.API.Common.Repository.Interfaces
{
    /// <summary>
    /// Figures about custom fields (tColumn).
    /// </summary>
    public interface ICustomFieldRepository
    {
        /// <summary>
        /// Counts the custom fields flagged for use in integrations, across all tables.
        /// </summary>
        Task<int> GetIncludedCustomFieldCountAsync(CancellationToken cancellationToken);
    }
}
