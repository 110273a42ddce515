using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Repository.Interfaces
{
    /// <summary>
    /// Interface for manipulation with SLA rights logs.
    /// </summary>
    public interface ISlaRightsLogRepository
    {
        /// <summary>
        /// Writes log about SLA rights in section into database.
        /// </summary>
        /// <param name="model">Log model attributes</param>
        void Write(SlaRightsLog model);
    }
}
