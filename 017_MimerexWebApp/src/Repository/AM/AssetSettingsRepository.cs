/*
 * Reads and writes the asset assignment and asset check settings tables, which
 * AssetConfirmationRepository's asset query cross-applies. Each getter reads the first row of its
 * table through Dapper, and each setter writes through Dapper.Contrib's Update. Every call opens
 * its own ConnectionScope and runs in its transaction.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Dapper;
using Dapper.Contrib.Extensions;

namespace Mimerex.WebApp.Repository.AM
{
    public class AssetSettingsRepository : IAssetSettingsRepository
    {
        public AssetAssignmentSettings GetAssetAssignmentSettings()
        {
            const string query = "SELECT * FROM AssetAssignmentSettings";

            using (var connectionScope = ConnectionScope.Get())
            {
                // With no where clause or order by, this returns the first row the database
                // yields, or null if the table is empty.
                return connectionScope.Connection.QueryFirstOrDefault<AssetAssignmentSettings>(query, transaction: connectionScope.Transaction);
            }
        }

        public void SetAssetAssignmentSettings(AssetAssignmentSettings newSettings)
        {
            using (var connectionScope = ConnectionScope.Get())
            {
                // Update writes the entity's properties to the row matched by its key, so
                // newSettings must carry the key of the existing row.
                connectionScope.Connection.Update(newSettings, transaction: connectionScope.Transaction);
            }
        }

        public AssetCheckSettings GetAssetCheckSettings()
        {
            const string query = "SELECT * FROM AssetCheckSettings";

            using (var connectionScope = ConnectionScope.Get())
            {
                return connectionScope.Connection.QueryFirstOrDefault<AssetCheckSettings>(query, transaction: connectionScope.Transaction);
            }
        }

        public void SetAssetCheckSettings(AssetCheckSettings newSettings)
        {
            using (var connectionScope = ConnectionScope.Get())
            {
                // Same key rule as SetAssetAssignmentSettings.
                connectionScope.Connection.Update(newSettings, transaction: connectionScope.Transaction);
            }
        }
    }
}
