/*
 * Reads person records for suggestion lists, lookups by id, paged and filtered listings, and
 * duplicate login or email checks. Each public method opens a scope from the shared database
 * context and runs its SQL on that scope's connection and transaction. The suggestion queries fill
 * a temporary table from spPersonSearch and join it back to person and account rows in the
 * procedure's order. The paged listing builds its SQL text from the query parameters and splits
 * each row into user, total and custom-item parts. It then reshapes the custom columns and shifts
 * dates into the current person's time zone.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Context.DB;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.RestApi.Mappers.Common;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Infrastructure.Helpers;
using Mimerex.RestApi.Repositories.Common.Interfaces;
using Dapper;
using Dapper.Contrib.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Mimerex.RestApi.Repositories.Common
{
    /// <summary>
    /// Uses dbContext and CustTableName without declaring them, so both come from BaseRepository.
    /// </summary>
    public class UserRepository : BaseRepository, IUserRepository
    {
        /// <summary>
        /// Used only by GetById, to fill in the organization name after the person row is loaded.
        /// </summary>
        private readonly Mimerex.API.SD.Repository.Interfaces.IAccountRepository apiAccountRepository;
        /// <summary>
        /// Supplies the tPersonCust column definitions that BuildQuery turns into custom-item
        /// columns and that GetByParamsAsync uses to type and reshape them.
        /// </summary>
        private readonly IColumnRepository columnRepository;

        public UserRepository(IDbContext dbContext, Mimerex.API.SD.Repository.Interfaces.IAccountRepository apiAccountRepository, IColumnRepository columnRepository) : base(dbContext)
        {
            this.apiAccountRepository = apiAccountRepository;
            this.columnRepository = columnRepository;
        }

        /// <summary>
        /// Returns at most 100 people matching the sample, limited to people who have at least one
        /// vSlaAccess row. Rows whose name and both emails are all blank or whitespace are dropped,
        /// and the procedure's ranking is kept.
        /// </summary>
        public async Task<IEnumerable<UserBase>> SuggestApplicantAsync(string sample, int rightLimitationPersonId, System.Threading.CancellationToken cancellationToken)
        {
            using (var scope = dbContext.GetScope())
            {
                // INSERT ... EXEC fills the six non-identity columns by position, so they must
                // match the procedure's result set. The IDENTITY column numbers rows in insertion
                // order, so ORDER BY S.[Order] returns them as spPersonSearch ranked them.
                const string query = @"CREATE TABLE #SuggestApplicant
                    (
	                    PersonId INT,
	                    PersonEmail NVARCHAR(255),
	                    PersonEmail2 NVARCHAR(255),
	                    DisplayLine1 NVARCHAR(MAX),
	                    DisplayLine2 NVARCHAR(MAX),
	                    DisplaySingleLine NVARCHAR(MAX),
	                    [Order] int IDENTITY
                    )

                    INSERT INTO #SuggestApplicant
                     exec spPersonSearch @sample, NULL, 0, @personId, @where = 'AND EXISTS (SELECT TOP 1 1 FROM vSlaAccess WHERE liSlaAccessPersonId = p.iPersonId)', @top = 100, @onlyCustomizableUsers = 1, @rightLimitationPersonId = @rightLimitationPersonId

                    SELECT 
                        P.iPersonId as Id,
						P.sPerson as [Name],
						P.sPersonEmail as Email,
						P.Email2 as Email2,
						P.sPersonPhone as Phone,
						P.Phone2 as Phone2,
						P.sPersonMobile as MobilePhone,
						P.sPersonDepartment as Department,
						P.sPersonOffice as Office,
						P.sPersonWorkPosition as WorkPosition,
						A.sAccount as Organization,
						P.liAccountId as OrganizationId,
						P.mPersonContact as OtherContacts
                    FROM #SuggestApplicant S
                    JOIN tPerson P ON S.PersonId = P.iPersonId
					LEFT JOIN tAccount A ON P.liAccountId = A.iAccountId
                    WHERE
                        NULLIF(TRIM(P.sPerson), '') IS NOT NULL
                        OR NULLIF(TRIM(P.sPersonEmail), '') IS NOT NULL
                        OR NULLIF(TRIM(P.Email2), '') IS NOT NULL
                    ORDER BY S.[Order] ASC";

                // personId is sent as a typed null int so that a parameter is still declared for
                // it. Dapper maps each aliased column (Id, Name, Email, ...) to the UserBase
                // property with the same name.
                var result = await scope.Connection.QueryAsync<UserBase>(new CommandDefinition(query, new { personId = (int?)null, sample, rightLimitationPersonId }, scope.Transaction, cancellationToken: cancellationToken));

                return result;
            }
        }

        /// <summary>
        /// Works like SuggestApplicantAsync, but the access check is narrowed to vSlaAccess rows
        /// for the given section and the person's name must be non-null. The final SELECT does not
        /// filter out blank names or emails.
        /// </summary>
        public async Task<IEnumerable<UserBase>> SuggestRequestedForAsync(string sample, int sectionId, int rightLimitationPersonId, System.Threading.CancellationToken cancellationToken)
        {
            using (var scope = dbContext.GetScope())
            {
                // sectionId is written into the text of the @where argument rather than bound as a
                // parameter, so the statement text differs for each section. For example, section
                // 7 produces "...liSlaAccessHdSectionId = 7)".
                var query = $@"CREATE TABLE #SuggestNewRequestedFor
                    (
                        PersonId INT,
                        PersonEmail NVARCHAR(255),
                        PersonEmail2 NVARCHAR(255),
                        DisplayLine1 NVARCHAR(MAX),
                        DisplayLine2 NVARCHAR(MAX),
                        DisplaySingleLine NVARCHAR(MAX),

                        [Order] int IDENTITY
                    )

                    INSERT INTO #SuggestNewRequestedFor
                    exec spPersonSearch @sample, NULL, 0, @personId, @where = '
                                        AND EXISTS(SELECT * FROM vSlaAccess WHERE vSlaAccess.liSlaAccessPersonId = p.iPersonId and vSlaAccess.liSlaAccessHdSectionId = {sectionId})
							                        AND p.sPerson IS NOT NULL', @top = 100, @onlyCustomizableUsers = 1, @rightLimitationPersonId = @rightLimitationPersonId

                    SELECT
                        P.iPersonId as Id,
						P.sPerson as [Name],
						P.sPersonEmail as Email,
						P.Email2 as Email2,
						P.sPersonPhone as Phone,
						P.Phone2 as Phone2,
						P.sPersonMobile as MobilePhone,
						P.sPersonDepartment as Department,
						P.sPersonOffice as Office,
						P.sPersonWorkPosition as WorkPosition,
						A.sAccount as Organization,
						P.liAccountId as OrganizationId,
						P.mPersonContact as OtherContacts
                    FROM #SuggestNewRequestedFor S
                    JOIN tPerson P ON S.PersonId = P.iPersonId
                    LEFT JOIN tAccount A ON P.liAccountId = A.iAccountId
                    ORDER BY S.[Order] ASC";

                // Binds the same parameters as SuggestApplicantAsync. sectionId is not among them
                // because it is already part of the SQL text.
                var result = await scope.Connection.QueryAsync<UserBase>(new CommandDefinition(query, new { personId = (int?)null, sample, rightLimitationPersonId }, scope.Transaction, cancellationToken: cancellationToken));

                return result;
            }
        }

        /// <summary>
        /// Loads the tPerson row by key through Dapper.Contrib and returns null when no row exists.
        /// The organization name is then looked up synchronously through the account repository. It
        /// stays null when OrganizationId is null or the account lookup returns null.
        /// </summary>
        public async Task<UserBase?> GetById(int userId)
        {
            using (var scope = dbContext.GetScope())
            {
                var result = await scope.Connection.GetAsync<tPerson>(userId, scope.Transaction);
                var user = result == null ? null : result.ToUserBase();

                if (user == null)
                {
                    return null;
                }

                var account = user.OrganizationId.HasValue ? apiAccountRepository.GetById(user.OrganizationId.Value) : null;

                user.Organization = account?.sAccount;

                return user;
            }
        }

        /// <summary>
        /// Builds the SQL before opening the scope. It then binds the filter parameters plus
        /// search, personId and localeId, so the filter's own parameters must not use those three
        /// names.
        /// </summary>
        public async Task<IEnumerable<QueryResult<User>>> GetByParamsAsync(IQueryParams prms, bool checkRights, bool isAmActivated, System.Threading.CancellationToken cancellationToken)
        {
            var query = BuildQuery(prms, checkRights, isAmActivated);

            using (var scope = dbContext.GetScope())
            {
                var objectPerson = PersonPrincipal.CurrentPersonLocaleOrDefault;
                // The added keys go into the filter's own parameter collection when one exists,
                // and into a new dictionary otherwise.
                var parameters = prms.SqlFilter?.Params ?? new Dictionary<string, object>();
                // A missing search is sent as an empty string, never null.
                parameters.Add("search", !string.IsNullOrEmpty(prms.Search) ? prms.Search : "");
                parameters.Add("personId", PersonPrincipal.CurrentPersonId);
                parameters.Add("localeId", objectPerson);
                var tz = PersonPrincipal.CurrentPersonTimezone;
                // Column definitions are loaded for the current locale, and the same list serves
                // both the per-row type map and the post-processing step.
                var allColumns = columnRepository.GetAll(objectPerson, "tPersonCust", true);
                // The SELECT emits two columns named Separator, so splitting on "Separator" cuts
                // each row into three parts: the User columns, then a part holding Total, then the
                // custom-item columns. The callback rebuilds the column type map for every row.
                var result = await scope.Connection.QueryAsync<User, dynamic, dynamic, QueryResult<User>>(new CommandDefinition(query, parameters, scope.Transaction, cancellationToken: cancellationToken), (user, totalsDynamic, customItemsDynamic) =>
                {
                    return MapResults(user, totalsDynamic, customItemsDynamic, tz, CustomItemHelper.GetColumnTypeMap(allColumns));
                }, "Separator");

                // The reshaped sequence replaces the mapped results, so the time conversion below
                // runs on the reshaped items.
                result = CustomItemHelper.PrepareCustomColumns(result, allColumns);

                // Skipped when the current person's zone is UTC or the caller asks to skip it.
                // Otherwise every DateTimeOffset property of each User is converted from UTC to
                // local time.
                if (tz != TimeZoneInfo.Utc && !prms.SkipTimeConversion)
                {
                    var tzProperties = ObjectExtensions.GetDateTimeOffsetProperties<User>();
                    result.ForAll(t =>
                    {
                        t.Result.ConvertUtcDateTimeToLocal(tzProperties);
                    });
                }

                return result;
            }
        }

        /// <summary>
        /// Reports whether a non-removed person other than userId already has the login or the
        /// email, compared case-insensitively. It returns false without querying when both values
        /// are empty. With the default userId of 0, no row is excluded unless a person has id 0.
        /// </summary>
        public bool CheckDuplicity(string login, string email, int userId = 0)
        {
            if (string.IsNullOrEmpty(login) && string.IsNullOrEmpty(email))
            {
                return false;
            }

            using (var scope = dbContext.GetScope())
            {
                var conditions = new List<string>();

                if (!string.IsNullOrEmpty(login))
                {
                    conditions.Add(@"LOWER(sPersonLogin) = LOWER(@login)");
                }

                if (!string.IsNullOrEmpty(email))
                {
                    conditions.Add(@"LOWER(sPersonEmail) = LOWER(@email)");
                }

                // The parentheses keep the OR inside one group, so the removed-date and id
                // conditions apply to both matches. For example, login "jdoe" with no email gives:
                // dPersonRemoved IS NULL AND (LOWER(sPersonLogin) = LOWER(@login)) AND iPersonId
                // <> @userId.
                var sql = $@"
                SELECT CASE WHEN EXISTS (
                    SELECT 1 FROM tPerson
                    WHERE dPersonRemoved IS NULL AND ({string.Join(" OR ", conditions)}) AND iPersonId <> @userId
                ) THEN 1 ELSE 0 END";

                // All three values are bound even when only one condition was added. A result of 1
                // converts to true.
                var result = scope.Connection.ExecuteScalar<bool>(sql, new { login, email, userId });
                return result;
            }
        }

        /// <summary>
        /// Treats Dapper's dynamic rows as key/value sequences. Total is read from the "Total" key.
        /// If that key is absent, FirstOrDefault yields an empty pair whose null Value makes Total
        /// null, and when counting is off the SQL itself sends NULL. The liPersonId join key is
        /// excluded from the custom items.
        /// </summary>
        private QueryResult<User> MapResults(User user, dynamic totalsDynamic, dynamic customItemsDynamic, TimeZoneInfo currentPersonTimezone, IReadOnlyDictionary<string, string> customSchema)
        {
            IEnumerable<KeyValuePair<string, object>> customItems = customItemsDynamic;
            IEnumerable<KeyValuePair<string, object>> totals = totalsDynamic;
            var value = totals.Where(t => t.Key == "Total").FirstOrDefault().Value as int?;
            user.CustomItems = new CustomItemWrapper(customItems, currentPersonTimezone, new List<string> { "liPersonId" }, CustTableName, customSchema);
            return new QueryResult<User>
            {
                Result = user,
                Total = value
            };
        }

        /// <summary>
        /// Filters through the #foundUsers search results whenever rights are checked or a search
        /// term is given. The asset NodeId is joined only when that feature is active and objectId
        /// is selected.
        /// </summary>
        private string BuildQuery(IQueryParams queryParams, bool checkRights, bool isAmActivated)
        {
            bool jointableWithSearchResults = checkRights || !string.IsNullOrEmpty(queryParams.Search);
            bool useAmId = isAmActivated && SqlQueryHelper.IsFieldSelected("objectId", queryParams.Select);
            // When rights are checked, both the custom columns and the inner JOIN to tPersonCust
            // are left out. When they are not checked, people without a tPersonCust row drop out
            // of the result.
            var customItemsColumns = checkRights ? string.Empty : SqlQueryHelper.GetCachedCustomItemsString<User>("tPersonCust", CustTableName, columnRepository, queryParams.Select, true);
            // The inner query exposes every aliased column so that the filter SQL and OrderBy can
            // refer to those aliases. COUNT(*) OVER() runs after filtering but before paging, so
            // each row carries the full filtered count. OFFSET/FETCH takes Top + 1 rows: Skip 40
            // and Top 20 return ordered rows 41 to 61. The outer query re-joins tPerson for full
            // rows and sorts by RowNum, which keeps the page's order. OrderBy, the filter SQL,
            // Skip and Top are inserted as text.
            var query = $@"
            {(jointableWithSearchResults ? SearchQueryPart() : string.Empty)}

            WITH UserIds AS 
            (
            SELECT id, Total, ROW_NUMBER() OVER(ORDER BY {queryParams.OrderBy}) as RowNum FROM
            (
	            SELECT *, {(queryParams.Count ? "COUNT(*) OVER()" : "NULL")} as Total FROM
	            (
		            SELECT iPersonId as id, {(useAmId ? "v.NodeId" : "NULL")} as objectId, AzureAdObjectId as azureAdObjectId,
                    sPerson as name, sPersonEmail as email, p.Email2 as email2, sPersonPhone as phone, p.Phone2 as phone2, sPersonMobile as mobilePhone, sPersonDepartment as department, 
		            sPersonOffice as office, sPersonWorkPosition as workPosition, liAccountId as OrganizationId, a.sAccount as organization, mPersonContact as otherContacts, SamAccountName sAMAccountName, sPersonLogin as login,
		            dPersonCreated as createdDate, bPersonSystem as isSystem, bHidden as isHidden, bPersonShared as isShared, bPersonAccountDisabled as isDisabled, bPersonGuest as isGuest,
		            App as isApp, dPersonRemoved as removedDate, liPersonManagerPersonId as managerId, liPersonDelegatePersonId as substituteId, OutOfOfficeSince as outOfOfficeFrom, OutOfOfficeUntil as outOfOfficeTo, sPersonPersonalNumber as personalNumber, 
		            COALESCE(iPersonLocaleId ,(SELECT iPropertyValue FROM tProperty WHERE sProperty = 'DefaultLanguageId'), (select iDbLocaleId from tDb)) as localeId, 
                    COALESCE(TimeZone, (SELECT sPropertyValue FROM tProperty WHERE sProperty = 'DefaultTimeZone')) as timeZone 
                    {customItemsColumns}, sFirstName as firstName, sLastName as lastName, sPersonAdGuid as adGuid,
                    sPersonSID as sid, sPersonAdPath as adPath
                    FROM {(jointableWithSearchResults ? "#foundUsers fu JOIN tPerson p on fu.PersonId=p.iPersonId" : "tPerson p")}
                    LEFT JOIN tAccount a on p.liAccountId=a.iAccountId
                    {(useAmId ? "LEFT JOIN vAssetUserPerson v ON v.PersonId = p.iPersonId" : "")}
		            {(checkRights ? "" : "JOIN tPersonCust customItems on customItems.liPersonId=p.iPersonId")}
	            ) AllRows WHERE {queryParams.SqlFilter?.Sql ?? "1=1"} 
            ) AllRowsFiltered
            ORDER BY {queryParams.OrderBy} OFFSET {queryParams.Skip} ROWS FETCH NEXT {queryParams.Top + 1} ROWS ONLY
            )
            SELECT iPersonId as id, {(useAmId ? "v.NodeId" : "NULL")} as objectId, AzureAdObjectId as azureAdObjectId,
                    sPerson as name, sPersonEmail as email, p.Email2 as email2, sPersonPhone as phone, p.Phone2 as phone2, sPersonMobile as mobilePhone, sPersonDepartment as department, 
		            sPersonOffice as office, sPersonWorkPosition as workPosition, liAccountId as OrganizationId, a.sAccount as organization, mPersonContact as otherContacts, SamAccountName sAMAccountName, sPersonLogin as login,
		            dPersonCreated as createdDate, bPersonSystem as isSystem, bHidden as isHidden, bPersonShared as isShared, bPersonAccountDisabled as isDisabled, bPersonGuest as isGuest,
		            App as isApp, dPersonRemoved as removedDate, liPersonManagerPersonId as managerId, liPersonDelegatePersonId as substituteId, OutOfOfficeSince as outOfOfficeFrom, OutOfOfficeUntil as outOfOfficeTo, sPersonPersonalNumber as personalNumber, 
		            COALESCE(iPersonLocaleId ,(SELECT iPropertyValue FROM tProperty WHERE sProperty = 'DefaultLanguageId'), (select iDbLocaleId from tDb)) as localeId, 
                    COALESCE(TimeZone, (SELECT sPropertyValue FROM tProperty WHERE sProperty = 'DefaultTimeZone')) as timeZone,
                    sFirstName as FirstName, sLastName as LastName, sPersonAdGuid as adGuid,
                    sPersonSID as sid, sPersonAdPath as adPath, 
		            0 as Separator, Total,
		            0 as Separator {customItemsColumns}
            FROM UserIds uids
            join tPerson p on uids.id=p.iPersonId
            LEFT JOIN tAccount a on p.liAccountId=a.iAccountId
            {(useAmId ? "LEFT JOIN vAssetUserPerson v ON v.PersonId = p.iPersonId" : "")}
             {(checkRights ? "" : "JOIN tPersonCust customItems on customItems.liPersonId=p.iPersonId")}
            ORDER BY uids.RowNum
            
            {(jointableWithSearchResults ? SearchQueryPartDropTable() : string.Empty)}";

            return query;
        }

        private string SearchQueryPart() => @"CREATE TABLE #foundUsers (
	                [PersonId] [nvarchar](max) NOT NULL,
	                [PersonEmail] [nvarchar](max) NULL,
	                [PersonEmail2] [nvarchar](max) NULL,
	                [DisplayLine1] [nvarchar](max) NULL,
	                [DisplayLine2] [nvarchar](max) NULL,
	                [DisplaySingleLine] [nvarchar](max) NULL
                );
                INSERT #foundUsers EXECUTE spPersonSearch @search, NULL, 1, @personId, NULL, 1000000, 1, @personId;
                ";

        /// <summary>
        /// Appended at the end of the same batch that created #foundUsers, and only when
        /// SearchQueryPart was included.
        /// </summary>
        private string SearchQueryPartDropTable() => @"DROP TABLE #foundUsers;";
    }
}
