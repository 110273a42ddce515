/*
 * Reads and writes per-person named values in the ProfileValue table, where each row holds a
 * string value, an integer value and a Backup flag that keeps a backup copy apart from the live
 * one. Every method opens its own scope from the context and runs its SQL on that scope's
 * connection and transaction. InsertOrUpdate first checks for a row with the same person, name and
 * backup flag, then inserts or updates it. Get and GetIntValue read by the same keys, and Delete
 * removes rows by name.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;
using System.Linq;

namespace Mimerex.API.Common.Repository
{
    internal class ProfileValueRepository : RepositoryBase, IProfileValueRepository
    {
        public ProfileValueRepository(IDbContext dbContext)
            : base(dbContext)
        {
        }

        public int? GetIntValue(int personId, string valueName)
        {
            using (var scope = dbContext.GetScope())
            {
                int? result = null;
                // Reads only the live row (Backup = 0), and yields null both when no row matches
                // and when that row's IntValue is null.
                result = scope.Connection.QueryFirstOrDefault<int?>(
                    @"select IntValue from ProfileValue where PersonId = @personId and ValueName = @valueName and [Backup] = 0",
                    new
                    {
                        personId = personId,
                        valueName = valueName
                    },
                    scope.Transaction);
                return result;
            }
        }

        public void InsertOrUpdate(int personId, string valueName, string stringValue, int? intValue, bool backup = false)
        {
            using (var scope = dbContext.GetScope())
            {
                var value = new ProfileValue
                {
                    StringValue = stringValue,
                    IntValue = intValue,
                    PersonId = personId,
                    ValueName = valueName,
                    Backup = backup

                };

                // The query returns a single row holding 1 when a match exists, so FirstOrDefault
                // gives true; with no rows it gives false and an insert follows.
                var hasRecord = scope.Connection.Query<bool>(
                    @"select top 1 1 from ProfileValue where ValueName=@valueName and PersonId=@personId and [Backup] = @backup",
                    new
                    {
                        personId = personId,
                        valueName = valueName,
                        backup = backup
                    },
                    scope.Transaction).FirstOrDefault();
                // The update overwrites both values, so passing a null stringValue or intValue
                // clears the stored one. Live and backup rows for the same person and name are
                // kept as separate records.
                if (!hasRecord)
                    scope.Connection.Insert(value, scope.Transaction);
                else
                    scope.Connection.Execute(
                        @"update ProfileValue set IntValue=@intValue, StringValue=@stringValue where ValueName=@valueName and PersonId=@personId and [Backup] = @backup",
                        new
                        {
                            personId = personId,
                            valueName = valueName,
                            stringValue = stringValue,
                            intValue = intValue,
                            backup = backup
                        },
                        scope.Transaction);
            }
        }

        public ProfileValue Get(int personId, string valueName, bool backup = false)
        {
            using (var scope = dbContext.GetScope())
            {
                // The cast makes IntValue come back as int for the mapping. The method returns
                // null when no row matches, and if several rows match it takes the first one.
                ProfileValue result = scope.Connection.Query<ProfileValue>(
                    @"
                    SELECT PersonId, ValueName, StringValue, CAST(IntValue as int) as IntValue, [Backup] FROM ProfileValue WHERE ValueName=@valueName and PersonId=@personId and [Backup] = @backup",
                    new
                    {
                        personId = personId,
                        valueName = valueName,
                        backup = backup
                    },
                    scope.Transaction).FirstOrDefault();
                return result;
            }
        }

        public void Delete(
            string valueName,
            string stringValue = null,
            int? personId = null,
            int? intValue = null,
            bool backup = false,
            string where = null)
        {
            using (var scope = dbContext.GetScope())
            {
                // Without an extra clause, this removes every row with the given name, for all
                // persons and both Backup states.
                var sql = $"delete ProfileValue where ValueName=@valueName {where}";
                scope.Connection.Execute(sql,
                    new
                    {
                        personId = personId,
                        valueName = valueName,
                        stringValue = stringValue,
                        intValue = intValue,
                        backup = backup
                    },
                    scope.Transaction);
            }
        }
    }
}
