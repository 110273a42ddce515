/*
 * Stores and reads organizations as tAccount rows, each with up to two tAddress rows and a row of
 * custom values in tAccountCust. Create inserts the addresses first, so their ids can go into the
 * account row, then inserts the account and its custom values in one transaction. After
 * committing, it reads the new row back through GetByParamsAsync. GetByParamsAsync runs the paged
 * query from BuildQuery and splits each row into three parts for MapResults. It then converts
 * dates into the current person's time zone. Update loads the stored account, copies only the
 * changed delta properties onto it and its addresses, and upserts addresses before saving the
 * account.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Infrastructure.Helpers;
using Mimerex.RestApi.Mappers.Common;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.Common.Enum;
using Mimerex.RestApi.Models.SD;
using Mimerex.RestApi.Repositories.Common.Interfaces;
using Dapper;
using Dapper.Contrib.Extensions;
using Microsoft.AspNetCore.OData.Deltas;

namespace Mimerex.RestApi.Repositories.Common
{
    /// <summary>
    /// Repository for organizations; the column repository supplies custom-column metadata and the
    /// account repository loads existing rows for Update.
    /// </summary>
    public class OrganizationRepository : BaseRepository, IOrganizationRepository
    {
        private readonly IColumnRepository columnRepository;
        private readonly IAccountRepository accountRepository;

        public OrganizationRepository(IDbContext dbContext, IColumnRepository columnRepository,
            IAccountRepository accountRepository)
            : base(dbContext)
        {
            this.columnRepository = columnRepository;
            this.accountRepository = accountRepository;
        }

        /// <summary>
        /// Returns the organization as re-read from the database, so the result has its generated
        /// id, addresses and custom items in local time. It is null if the read-back finds no row.
        /// </summary>
        public async Task<Organization> Create(Organization organization, CancellationToken cancellationToken)
        {
            var accountToSave = organization.ToTAccount();

            accountToSave.dCreated = DateTime.UtcNow;
            accountToSave.dModified = DateTime.UtcNow;

            // CreateAddress returns null when all four parts are null, and then no address row is
            // inserted and the id stays unset.
            var addr1 = CreateAddress(organization.StreetAddress1, organization.CityAddress1, organization.ZipAddress1,
                organization.CountryAddress1);
            var addr2 = CreateAddress(organization.StreetAddress2, organization.CityAddress2, organization.ZipAddress2,
                organization.CountryAddress2);
            using var scope = this.dbContext.GetScope();

            scope.BeginTransaction();

            if (addr1 is not null)
            {
                // The id returned by the insert is cast to int and stored on the account before
                // the account itself is inserted.
                accountToSave.AddressId =
                    (int)scope.Connection.Insert(addr1, scope.Transaction);
            }

            if (addr2 is not null)
            {
                accountToSave.Address2Id =
                    (int)scope.Connection.Insert(addr2, scope.Transaction);
            }

            // Inserted last, because AddressId and Address2Id must already be filled in.
            var insertedId = (int)scope.Connection.Insert(accountToSave, scope.Transaction);

            // Null-safe: custom values are written only when at least one custom item is present.
            if ((organization.CustomItems?.CustomItems?.Count ?? 0) > 0)
            {
                var customColumnsModel = new CustomColumnsModel
                {
                    EntityId = insertedId,
                    CustomTableName = DbUtility.CustomTables.tAccountCust,
                    ColumnValues = organization.CustomItems.ToColumnValues(this.columnRepository,
                        DbUtility.CustomTables.tAccountCust, PersonPrincipal.CurrentPersonLocaleOrDefault, true)
                };

                CustomColumn.UpdateValues(customColumnsModel);
            }

            // Committed before the read-back so the query sees the new rows.
            scope.CommitTransaction();
            var qParams = new ODataQueryParams(insertedId);
            return (await GetByParamsAsync(qParams, cancellationToken))?.FirstOrDefault()?.Result;
        }

        /// <summary>
        /// An address is made when any part is non-null, even an empty string. For example, street
        /// "" with the rest null still yields a row.
        /// </summary>
        private static tAddress CreateAddress(string street, string city, string zip, string country)
        {
            if (street != null || city != null || zip != null || country != null)
            {
                return new tAddress
                {
                    City = city,
                    Country = country,
                    Street = street,
                    ZIP = zip
                };
            }

            return null;
        }

        /// <summary>
        /// Runs the paged query and returns one QueryResult per organization, with Total set only
        /// when counting was requested.
        /// </summary>
        public async Task<IEnumerable<QueryResult<Organization>>> GetByParamsAsync(ODataQueryParams prms,
            CancellationToken cancellationToken)
        {
            var sqlQuery = this.BuildQuery(prms);

            using var scope = this.dbContext.GetScope();

            var locale = PersonPrincipal.CurrentPersonLocaleOrDefault;
            // localeId is added to the filter's own parameter collection when one exists;
            // otherwise it goes into a new dictionary.
            var sqlParams = prms.SqlFilter?.Params ?? new Dictionary<string, object>();

            sqlParams.Add("localeId", locale);

            var tz = PersonPrincipal.CurrentPersonTimezone;
            // The same column list drives both per-row type mapping and PrepareCustomColumns, so
            // both see one schema.
            var allColumns = this.columnRepository.GetAll(locale, DbUtility.CustomTables.tAccountCust);

            // Dapper splits each row at every column named Separator: the organization columns
            // come first, then Separator plus Total, then Separator plus the custom columns.
            var results = await scope.Connection.QueryAsync<Organization, dynamic, dynamic, QueryResult<Organization>>(
                new CommandDefinition(sqlQuery, sqlParams, scope.Transaction, cancellationToken: cancellationToken),
                (org, totalsDynamic, customItemsDynamic) => this.MapResults(org, totalsDynamic, customItemsDynamic,
                    tz, CustomItemHelper.GetColumnTypeMap(allColumns)),
                "Separator"
            );
            var resultList = CustomItemHelper.PrepareCustomColumns(results, allColumns);
            
            // Dates are left in UTC when the person's zone is UTC or the caller sets
            // SkipTimeConversion.
            if (tz != TimeZoneInfo.Utc && !prms.SkipTimeConversion)
            {
                var tzProperties = ObjectExtensions.GetDateTimeOffsetProperties<Organization>();
                resultList.ForAll(t => t.Result.ConvertUtcDateTimeToLocal(tzProperties));
            }

            return resultList;
        }

        /// <summary>
        /// The CTE filters on the aliased names (name, email, streetAddress1 and so on), so filter
        /// SQL must use those aliases. Total uses COUNT(*) OVER() before OFFSET, giving the full
        /// filtered count rather than the page size. It fetches Top + 1 rows; for example Skip 20,
        /// Top 10 gives OFFSET 20 ROWS FETCH NEXT 11 ROWS. The outer select joins back on the ids
        /// and sorts again by the same OrderBy. The join to tAccountCust is inner, so accounts
        /// without a custom row are left out.
        /// </summary>
        private string BuildQuery(IQueryParams queryParams)
        {
            return $@"
            WITH OrgIds AS 
            (
            SELECT id, Total FROM
            (
	            SELECT *, {(queryParams.Count ? "COUNT(*) OVER()" : "NULL")} as Total FROM
	            (
		            SELECT
                        iAccountId id,
                        sAccount name,
                        IdentificationNumber companyId,
                        TaxIdentificationNumber vatId,
                        Phone phone,
                        Phone2 phone2,
                        Email email,
                        Email2 email2,
                        Fax fax,
                        Web website,
                        a1.Street streetAddress1,
                        a1.ZIP zipAddress1,
                        a1.City cityAddress1,
                        a1.Country countryAddress1,
                        a2.Street streetAddress2,
                        a2.ZIP zipAddress2,
                        a2.City cityAddress2,
                        a2.Country countryAddress2,
                        dRemoved RemovedDate
                        {SqlQueryHelper.GetCachedCustomItemsString<Organization>(
                            DbUtility.CustomTables.tAccountCust, CustTableName, columnRepository, null)}
                    FROM tAccount o
                    JOIN tAccountCust {CustTableName} on o.iAccountId=customItems.liAccountId
                    LEFT JOIN tAddress a1 on o.AddressId=a1.id
                    LEFT JOIN tAddress a2 on o.Address2Id=a2.id
	            ) AllRows WHERE {queryParams.SqlFilter?.Sql ?? "1=1"} 
            ) AllRowsFiltered
            ORDER BY {queryParams.OrderBy} OFFSET {queryParams.Skip} ROWS FETCH NEXT {queryParams.Top + 1} ROWS ONLY
            )
            SELECT
                iAccountId id,
                sAccount name,
                IdentificationNumber companyId,
                TaxIdentificationNumber vatId,
                Phone phone,
                Phone2 phone2,
                Email email,
                Email2 email2,
                Fax fax,
                Web website,
                a1.Street streetAddress1,
                a1.ZIP zipAddress1,
                a1.City cityAddress1,
                a1.Country countryAddress1,
                a2.Street streetAddress2,
                a2.ZIP zipAddress2,
                a2.City cityAddress2,
                a2.Country countryAddress2,
                dRemoved RemovedDate,
		        0 as Separator, 
                Total, 
                0 as Separator
                {SqlQueryHelper.GetCachedCustomItemsString<Organization>(DbUtility.CustomTables.tAccountCust,
                    CustTableName, columnRepository, null)}
            FROM OrgIds oids
            JOIN tAccount o on oids.id = o.iAccountId
            JOIN tAccountCust {CustTableName} on oids.id=customItems.liAccountId
            LEFT JOIN tAddress a1 on o.AddressId=a1.id
            LEFT JOIN tAddress a2 on o.Address2Id=a2.id
            ORDER BY {queryParams.OrderBy}";
        }

        /// <summary>
        /// Takes the two dynamic parts of a split row, reads Total from the first and wraps the
        /// second as the organization's custom items, excluding the liAccountId key column.
        /// </summary>
        private QueryResult<Organization> MapResults(Organization organization, dynamic totalsDynamic,
            dynamic customItemsDynamic, TimeZoneInfo currentPersonTimezone,
            IReadOnlyDictionary<string, string> customSchema)
        {
            IEnumerable<KeyValuePair<string, object>> totals = totalsDynamic;
            IEnumerable<KeyValuePair<string, object>> customItems = customItemsDynamic;

            // When counting is off, the SQL yields NULL and Total becomes null; a missing key also
            // gives null through the default pair.
            var total = totals.Where(t => t.Key == "Total").FirstOrDefault().Value as int?;
            organization.CustomItems = new CustomItemWrapper(customItems, currentPersonTimezone,
                new List<string>() { "liAccountId" }, CustTableName, customSchema);

            return new QueryResult<Organization>()
            {
                Result = organization,
                Total = total
            };
        }

        /// <summary>
        /// Throws NotFoundException before changing anything if the account does not exist.
        /// </summary>
        public async Task Update(Delta<Organization> org, int orgId)
        {
            using var scope = this.dbContext.GetScope();
            scope.BeginTransaction();

            var originalDbOrg = this.accountRepository.GetById(orgId);
            if (originalDbOrg is null)
            {
                throw new NotFoundException($"Organization with id {orgId} not found.");
            }

            var changedProps = org.GetChangedPropertyNames();

            // Each call maps a model property to its tAccount column and copies the value only if
            // the delta marks it changed.
            ODataHelper.UpdateValueIfChanged(nameof(Organization.Name), nameof(tAccount.sAccount), org, originalDbOrg, changedProps);
            ODataHelper.UpdateValueIfChanged(nameof(Organization.CompanyId), nameof(tAccount.IdentificationNumber), org, originalDbOrg, changedProps);
            ODataHelper.UpdateValueIfChanged(nameof(Organization.VatId), nameof(tAccount.TaxIdentificationNumber), org, originalDbOrg, changedProps);
            ODataHelper.UpdateValueIfChanged(nameof(Organization.Phone), nameof(tAccount.Phone), org, originalDbOrg, changedProps);
            ODataHelper.UpdateValueIfChanged(nameof(Organization.Phone2), nameof(tAccount.Phone2), org, originalDbOrg, changedProps);
            ODataHelper.UpdateValueIfChanged(nameof(Organization.Email), nameof(tAccount.Email), org, originalDbOrg, changedProps);
            ODataHelper.UpdateValueIfChanged(nameof(Organization.Email2), nameof(tAccount.Email2), org, originalDbOrg, changedProps);
            ODataHelper.UpdateValueIfChanged(nameof(Organization.Fax), nameof(tAccount.Fax), org, originalDbOrg, changedProps);
            ODataHelper.UpdateValueIfChanged(nameof(Organization.Website), nameof(tAccount.Web), org, originalDbOrg, changedProps);

            // A missing address becomes an empty tAddress, which UpsertAddresses may insert if the
            // delta fills it in.
            var addr1 = originalDbOrg.AddressId.HasValue
                ? await this.GetAddressById(originalDbOrg.AddressId.Value)
                : new tAddress();
            var addr2 = originalDbOrg.Address2Id.HasValue
                ? await this.GetAddressById(originalDbOrg.Address2Id.Value)
                : new tAddress();

            ODataHelper.UpdateValueIfChanged(nameof(Organization.StreetAddress1), nameof(tAddress.Street), org, addr1, changedProps);
            ODataHelper.UpdateValueIfChanged(nameof(Organization.CityAddress1), nameof(tAddress.City), org, addr1, changedProps);
            ODataHelper.UpdateValueIfChanged(nameof(Organization.ZipAddress1), nameof(tAddress.ZIP), org, addr1, changedProps);
            ODataHelper.UpdateValueIfChanged(nameof(Organization.CountryAddress1), nameof(tAddress.Country), org, addr1, changedProps);
            ODataHelper.UpdateValueIfChanged(nameof(Organization.StreetAddress2), nameof(tAddress.Street), org, addr2, changedProps);
            ODataHelper.UpdateValueIfChanged(nameof(Organization.CityAddress2), nameof(tAddress.City), org, addr2, changedProps);
            ODataHelper.UpdateValueIfChanged(nameof(Organization.ZipAddress2), nameof(tAddress.ZIP), org, addr2, changedProps);
            ODataHelper.UpdateValueIfChanged(nameof(Organization.CountryAddress2), nameof(tAddress.Country), org, addr2, changedProps);

            // Runs before the account update so newly inserted address ids are saved in the
            // account row.
            await this.UpsertAddresses(addr1, addr2, originalDbOrg);

            originalDbOrg.dModified = DateTime.UtcNow;
            originalDbOrg.liModifiedPersonId = PersonPrincipal.CurrentPersonId;

            await scope.Connection.UpdateAsync(originalDbOrg, scope.Transaction);

            // Custom values are touched only when the delta includes CustomItems. The nested delta
            // copies just the changed custom values into a fresh wrapper.
            if (changedProps.Contains(nameof(Organization.CustomItems)))
            {
                org.TryGetPropertyValue(nameof(Organization.CustomItems), out var changedCustomItems);

                var customItemsWrapper = new CustomItemWrapper();
                ((Delta<CustomItemWrapper>)changedCustomItems).CopyChangedValues(customItemsWrapper);

                var customModel = customItemsWrapper is null
                    ? null
                    : new CustomColumnsModel
                    {
                        CustomTableName = DbUtility.CustomTables.tAccountCust,
                        EntityId = orgId,
                        ColumnValues = customItemsWrapper.ToColumnValues(this.columnRepository,
                            DbUtility.CustomTables.tAccountCust, PersonPrincipal.CurrentPersonLocaleOrDefault,
                            true)
                    };

                CustomColumn.UpdateValues(customModel, true);
            }

            scope.CommitTransaction();
        }

        #region Private methods

        /// <summary>
        /// An address that already has an id on the account is updated in full. Without an id, it
        /// is inserted only when some part is non-empty, and the new id is written back onto the
        /// account object. Unlike CreateAddress, empty strings count as absent here, so street ""
        /// with nothing else inserts no row.
        /// </summary>
        private async Task UpsertAddresses(tAddress addr, tAddress addr2, tAccount org)
        {
            using var scope = this.dbContext.GetScope();

            if (org.AddressId is not null)
            {
                await scope.Connection.UpdateAsync(addr, scope.Transaction);
            }
            else
            {
                if (!string.IsNullOrEmpty(addr.Street) || !string.IsNullOrEmpty(addr.City) ||
                    !string.IsNullOrEmpty(addr.Country) || !string.IsNullOrEmpty(addr.ZIP))
                {
                    org.AddressId = await scope.Connection.InsertAsync(addr, scope.Transaction);
                }
            }

            if (org.Address2Id is not null)
            {
                await scope.Connection.UpdateAsync(addr2, scope.Transaction);
                // The second address was updated, so the insert check below is skipped.
                return;
            }

            if (!string.IsNullOrEmpty(addr2.Street) || !string.IsNullOrEmpty(addr2.City) ||
                !string.IsNullOrEmpty(addr2.Country) || !string.IsNullOrEmpty(addr2.ZIP))
            {
                org.Address2Id = await scope.Connection.InsertAsync(addr2, scope.Transaction);
            }
        }

        /// <summary>
        /// Loads one address by id; Dapper's QueryFirstAsync throws if no row matches.
        /// </summary>
        private async Task<tAddress> GetAddressById(int id)
        {
            using var scope = this.dbContext.GetScope();
            return await scope.Connection.QueryFirstAsync<tAddress>("select * from tAddress where id = @id",
                new { id }, scope.Transaction);
        }

        #endregion
    }
}
