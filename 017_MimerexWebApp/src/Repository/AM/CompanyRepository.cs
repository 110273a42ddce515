/*
 * Reads and writes company rows through Dapper, opening a ConnectionScope in each method and
 * handing its connection and transaction to every command. Besides loading and saving, it offers a
 * name search for suggestions, counts and reassigns references from products and documents, checks
 * for duplicate names and computes the next UID.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Dapper;
using Dapper.Contrib.Extensions;

namespace Mimerex.WebApp.Repository.AM
{
    public class CompanyRepository : ICompanyRepository
    {
        public tblCompany GetById(int companyId)
        {
            string sql = $"select * from tblCompany where intCompanyId = @companyId";

            using var scope = ConnectionScope.Get();
            // Returns null when no company has this id.
            var com = scope.Connection.QueryFirstOrDefault<tblCompany>(sql,
                new { companyId }, scope.Transaction);

            return com;
        }
        public IEnumerable<object> SuggestCompany(string sample)
        {
            // Only valid companies are listed. A null or empty sample turns the filter off and
            // returns them all; otherwise the accent- and case-insensitive collation lets a sample
            // such as "cafe" match a name such as "Café Nord".
            string sql = $"""
                    SELECT * FROM (
                        SELECT 
                            intCompanyId id,
                            txtName Name,
                            txtCertifiedBy Certified
                        FROM tblCompany 
                        WHERE bolValid = 1
                    ) AS T 
                    where (Name LIKE N'%' + @sample + N'%' COLLATE Latin1_General_CI_AI OR @sample IS NULL OR @sample = '') ORDER BY Name
                    """;

            using var scope = ConnectionScope.Get();
            // The query is untyped, so each row comes back as a dynamic object with id, Name and
            // Certified members.
            var com = scope.Connection.Query(sql,
                new { sample }, scope.Transaction);

            return com;
        }
        public int CreateOrUpdate(tblCompany company)
        {
            using var scope = ConnectionScope.Get();
            // An id of 0 marks a new company: Dapper.Contrib inserts it and returns the generated
            // key as a long, which is cast to int. Any other id updates the existing row and
            // returns that same id.
            if (company.intCompanyId == 0)
            {
                return (int)scope.Connection.Insert(company, scope.Transaction);
            }
            else
            {
                scope.Connection.Update(company, scope.Transaction);
                return company.intCompanyId;
            }
        }
        public void Replace(int companyId, int replaceWithId)
        {
            using var scope = ConnectionScope.Get();

            // Both statements run as one batch. Afterwards every product produced by the original
            // company and every document it resold point to the replacement, while the original
            // company row itself stays.
            string sql = """
                update tblProduct set lintProducerCompanyId=@replaceId where lintProducerCompanyId=@originalId;
                update tblDocument set lintResellerCompanyId=@replaceId where lintResellerCompanyId=@originalId
                """;

            scope.Connection.Execute(sql, new
            {
                replaceId = replaceWithId,
                originalId = companyId
            }, scope.Transaction);
        }
        public bool IsUsed(int companyId)
        {
            using var scope = ConnectionScope.Get();

            // References from documents and products are counted together. The count is read as a
            // bool, so any count above zero gives true.
            string sql = """
                            select count(*) as c from
                                (select lintResellerCompanyId as CompanyId from tblDocument 
                                    union all 
                                 select lintProducerCompanyId as CompanyId from tblProduct) as t 
                             where t.CompanyId=@companyId
                         """;

            return scope.Connection.QueryFirstOrDefault<bool>(sql, new { companyId }, scope.Transaction);
        }
        public void Delete(int companyId)
        {
            using var scope = ConnectionScope.Get();
            scope.Connection.Execute("delete from tblCompany where intCompanyId=@companyId",
                new { companyId }, scope.Transaction);
        }
        public bool IsNameUsed(string companyName, int companyId)
        {
            using var scope = ConnectionScope.Get();

            // Excluding the company's own id lets a company keep its current name. For example, if
            // company 7 is named "X", ("X", 7) gives false, while ("X", 0) for a new company gives
            // true.
            string sql = """
                            select count(*) as c from tblCompany 
                            where txtName=@companyName and intCompanyId != @companyId
                         """;

            var r = scope.Connection.QueryFirstOrDefault<bool>(sql,
                    new { companyName, companyId }, scope.Transaction);

            return r;
        }

        public int GetNewUID()
        {
            string sql = """
                            select max(intCompanyUID) value
                            from tblCompany 
                            where txtCertifiedBy is null
                         """;

            using var scope = ConnectionScope.Get();
            dynamic nextUidV = scope.Connection.QueryFirst(sql, null, scope.Transaction);
            // The result is the highest UID among companies without a certifier, plus one. A
            // maximum of 41 gives 42; with no such rows MAX is NULL, which is coalesced to 0 and
            // gives 1.
            return (int) (nextUidV.value ?? 0) + 1;
        }
    }
}
