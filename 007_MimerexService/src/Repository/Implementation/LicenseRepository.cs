/*
 * Reads and clears automatic license assignment flags in tblLicHist, and each method opens its own
 * scope from the database context. Callers can ask whether any row has AutoAssign set, fetch the
 * rows flagged AutoAssignNow, and clear that flag for one row by id.
 */
namespace Mimerex.Service.Repository.Implementation;

using Mimerex.Context.DB;

internal class LicenseRepository : RepositoryBase, ILicenseRepository
{
    private readonly IDbContext dbContext;

    public LicenseRepository(ILogger<LicenseRepository> logger, IDbContext dbContext) : base(logger)
    {
        this.dbContext = dbContext;
    }

    public bool AutoAssignLicenseExists()
    {
        // Yields 1, read as true, when at least one row has AutoAssign=1, otherwise 0. EXISTS
        // stops at the first match.
        const string Query = @"select case when exists(select top 1 1 from tblLicHist where AutoAssign=1) then 1 else 0 end ";

        using (var connection = dbContext.GetScope())
        {
            return connection.Connection.ExecuteScalar<bool>(Query, transaction: connection.Transaction);
        }
    }

    public IEnumerable<tblLicHist> GetLicensesToAssignNow()
    {
        const string Query = @"select 
	            intLicHistId,
	            txtLicName,
	            AutoAssignNow
            from tblLicHist
            where AutoAssignNow=1";

        using (var connection = dbContext.GetScope())
        {
            // Only the id, name and AutoAssignNow columns are selected, so other tblLicHist
            // members keep their default values.
            return connection.Connection.Query<tblLicHist>(Query, transaction: connection.Transaction);
        }
    }

    public void UnsetAutoAssignNow(int id)
    {
        // An id with no matching row updates nothing and raises no error.
        const string Query = @"update tblLicHist set AutoAssignNow=0 where intLicHistId = @id";

        using (var connection = dbContext.GetScope())
        {
            connection.Connection.Execute(Query, new { id = id }, connection.Transaction);
        }
    }


}
