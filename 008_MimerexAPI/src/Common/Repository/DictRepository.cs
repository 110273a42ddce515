using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Dapper;

namespace Mimerex.API.Common.Repository
{
    /// <summary>
    /// Represents a repository class within an Mimerex API that enables data access operations for the tblDict table.
    /// </summary>
    internal class DictRepository : RepositoryBase, IDictRepository
    {
        public DictRepository(Mimerex.Context.DB.IDbContext dbContext)
            : base(dbContext)
        {
        }

        public bool Exists(int? classId)
        {
            Log.Trace("{ClassId}", classId);
            // A missing class id counts as not existing, without a database round trip.
            if (!classId.HasValue) return false;

            // TOP 1 stops at the first match; with no row QuerySingleOrDefault yields false.
            var sql = @"select TOP 1 1 from tblDict where lintClassId = @classId";
            using var scope = this.dbContext.GetScope();
            return scope.Connection.QuerySingleOrDefault<bool>(
                sql,
                new { classId },
                scope.Transaction);
        }

        public tblDict GetByClassId(int classId)
        {
            Log.Trace("{ClassId}", classId);

            // Matches either column, so a class id found in one row's lintClassId and another's
            // lintAllClassObjId can match more than one row; the first row returned is used.
            var sql = "select * from tblDict where lintClassId = @classId or lintAllClassObjId = @classId";
            using var scope = this.dbContext.GetScope();
            var entry = scope.Connection.QueryFirstOrDefault<tblDict>(
                sql,
                new { classId },
                scope.Transaction);
            return entry;
        }

        public void UpdateTypeName(int typeId, string name)
        {
            Log.Trace("{TypeId} {Name}", typeId, name);

            // Renames every row with this class id; only lintClassId is matched here, unlike the
            // lookup above.
            var sql = "update tblDict set txtText=@name where lintClassId=@typeId";
            using var scope = this.dbContext.GetScope();
            scope.Connection.Execute(sql, new { typeId, name }, scope.Transaction);
        }
    }
}
