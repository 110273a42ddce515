/*
 * Keeps the AM database's software-library tables (companies, products, product packs, registry
 * images and file images) in step with incoming library lists, runs follow-up maintenance on them,
 * and reads library data and per-node scan results back out. Each Update…Async method bulk-copies
 * its batch into a session temp table. It then inserts UIDs not yet stored, rewrites rows whose
 * timestamp changed, and sets bolValid = 0 on rows of the same certification missing from the
 * batch, all in one transaction. Products, packs and images resolve UIDs against rows already in
 * tblCompany and tblProduct, so companies must be updated before products, and products before
 * packs and images. Every method opens its own scope from the inherited dbContext and disposes it
 * before returning.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.AM.Model.SwLibrary;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;
using Microsoft.Data.SqlClient;

namespace Mimerex.API.AM.Repository;

/// <summary>
/// The database repository for getting software library.
/// </summary>
internal class SwLibRepository : RepositoryBase, ISwLibRepository
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SwLibRepository" /> class.
    /// </summary>
    /// <param name="dbContext">The database context.</param>
    public SwLibRepository(IDbContext dbContext) : base(dbContext)
    {
    }

    /// <summary>
    /// Sets the database SW library date.
    /// </summary>
    /// <param name="swlibDate">The SW library date.</param>
    public void SetDatabaseSwLibDate(DateTime swlibDate)
    {
        Log.Trace("{SwlibDate}", swlibDate);

        using (IConnectionScope scope = dbContext.GetScope())
        {
            // The statement has no WHERE clause, so it writes the date into every row of
            // tblVersion; GetDatabaseSwLibDate reads it back from the first row returned.
            scope.Connection.Execute("update tblVersion set dteSwLib=@swlibDate", new { swlibDate }, scope.Transaction);
        }
    }

    /// <summary>
    /// Is evaluation all detections after download enabled.
    /// </summary>
    public bool IsEvaluationAllDetectionsAfterDownloadEnabled()
    {
        Log.Trace("");

        using (IConnectionScope scope = dbContext.GetScope())
        {
            // ExecuteScalar<bool> takes the first column of the first row; with no settings row or
            // a NULL value Dapper yields default(bool), so the setting reads as disabled.
            return scope.Connection.ExecuteScalar<bool>("select SwlibEvalAllDetAfterDownload from MimerexServiceSettings", transaction: scope.Transaction);
        }
    }

    /// <summary>
    /// SQLs the cond null.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>The SQL condition for the specified value (compared via the <c>@certifiedBy</c> parameter), considering null values.</returns>
    private static string SqlCondNull(string? value)
    {
        // A null certification matches rows whose txtCertifiedBy is null. The
        // @certifiedBy parameter is then still passed but not referenced.
        if (value == null) return " is null";
        // Only the operator and parameter name are spliced into the SQL text, never the value, so
        // callers append the result directly after a column name. For example, with certifiedBy
        // "X" a join ends in txtCertifiedBy=@certifiedBy and the value travels as a parameter;
        // with null it ends in txtCertifiedBy is null, because an equality test against NULL is
        // never true in SQL.
        return "=@certifiedBy";
    }

    /// <summary>
    /// Converts null values to <see cref="DBNull.Value"/>.
    /// </summary>
    /// <param name="value">The value to convert.</param>
    /// <returns><see cref="DBNull.Value"/> if <paramref name="value"/> is null; otherwise, the value itself.</returns>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static object ObjectOrDBNull(object? value)
    {
        // Rows added to the DataTable get DBNull.Value in place of null, which SqlBulkCopy writes
        // as SQL NULL into the temp table; non-null values, including boxed value types, pass
        // through unchanged.
        return value ?? DBNull.Value;
    }

    /// <summary>
    /// Updates companies in the AM database asynchronously.
    /// </summary>
    /// <param name="list">The list of <see cref="SwLibCompany"/> items.</param>
    /// <param name="certifiedBy">The database's certification.</param>
    /// <param name="token">The <see cref="CancellationToken" />.</param>
    /// <returns><c>true</c> when the operation succeeds, <c>false</c> on cancellation.</returns>
    public async Task<bool> UpdateCompaniesAsync(List<SwLibCompany> list, string certifiedBy, CancellationToken token)
    {
        // The count expression tolerates a null list for logging, but the row loop further down
        // iterates list directly, so callers must pass a non-null list.
        Log.Trace("{Count} {CertifiedBy}", list?.Count ?? 0, certifiedBy);

        // Only OperationCanceledException is turned into a false result; SQL errors and any other
        // exception propagate to the caller.
        try
        {
            // Checking before GetScope lets an already-cancelled call return false without opening
            // a connection.
            token.ThrowIfCancellationRequested();

            using (var scope = dbContext.GetScope())
            {
                // All statements below run in this one transaction, so the insert, update and
                // invalidation steps are committed together; leaving the block through an
                // exception skips CommitTransaction.
                scope.BeginTransaction();

                // The local temp table lives only in this connection's session and mirrors the
                // tblCompany columns used below. Its primary key on intCompanyUID means a list
                // that contains the same UID twice makes the bulk copy fail.
                await scope.Connection.ExecuteAsync(new CommandDefinition(
                    @"create table #tmpCC (
    intCompanyUID int primary key,
    txtName nvarchar(255),
    txtAddress1 nvarchar(255),
    txtAddress2 nvarchar(255),
    txtCity nvarchar(255),
    txtZIP nvarchar(255),
    txtState nvarchar(255),
    txtWeb nvarchar(255),
    txtPhone nvarchar(255),
    bolProducer bit,
    bolReseller bit,
    bolPrint bit,
    txtDescription nvarchar(255),
    intFlags int,
    dteTimeStamp datetime,
    bolValid bit,
    txtCertifiedBy nvarchar(255),
    VendorCpe nvarchar(max),
    IsVendorCpeManual bit
)",
                    transaction: scope.Transaction,
                    cancellationToken: token));

                // Column names here must match the temp table exactly, because the bulk-copy
                // mappings below are built from these names; a renamed or missing column breaks
                // the copy.
                using (var table = new DataTable())
                {
                    table.Columns.Add("intCompanyUID", typeof(int));
                    table.Columns.Add("txtName", typeof(string));
                    table.Columns.Add("txtAddress1", typeof(string));
                    table.Columns.Add("txtAddress2", typeof(string));
                    table.Columns.Add("txtCity", typeof(string));
                    table.Columns.Add("txtZIP", typeof(string));
                    table.Columns.Add("txtState", typeof(string));
                    table.Columns.Add("txtWeb", typeof(string));
                    table.Columns.Add("txtPhone", typeof(string));
                    table.Columns.Add("bolProducer", typeof(bool));
                    table.Columns.Add("bolReseller", typeof(bool));
                    table.Columns.Add("bolPrint", typeof(bool));
                    table.Columns.Add("txtDescription", typeof(string));
                    table.Columns.Add("intFlags", typeof(int));
                    table.Columns.Add("dteTimeStamp", typeof(DateTime));
                    table.Columns.Add("bolValid", typeof(bool));
                    table.Columns.Add("txtCertifiedBy", typeof(string));
                    table.Columns.Add("VendorCpe", typeof(string));
                    table.Columns.Add("IsVendorCpeManual", typeof(bool));

                    // Each company becomes one row in list order; the token is checked per item so
                    // a long list can be abandoned before any staging SQL runs.
                    foreach (var c in list)
                    {
                        token.ThrowIfCancellationRequested();

                        // A null IsProducer, IsReseller or IsPrint becomes 0, a null IsValid
                        // becomes true, and IsVendorCpeManual is always false; other nullable
                        // fields go through ObjectOrDBNull. Rows.Add fills columns by position, so
                        // the argument order must follow the columns declared above.
                        table.Rows.Add(
                            c.UID,
                            ObjectOrDBNull(c.Name),
                            ObjectOrDBNull(c.Address1),
                            ObjectOrDBNull(c.Address2),
                            ObjectOrDBNull(c.City),
                            ObjectOrDBNull(c.Zip),
                            ObjectOrDBNull(c.State),
                            ObjectOrDBNull(c.Web),
                            ObjectOrDBNull(c.Phone),
                            c.IsProducer == null ? 0 : c.IsProducer,
                            c.IsReseller == null ? 0 : c.IsReseller,
                            c.IsPrint == null ? 0 : c.IsPrint,
                            ObjectOrDBNull(c.Description),
                            ObjectOrDBNull(c.Flags),
                            c.TimeStamp,
                            c.IsValid == null ? true : c.IsValid,
                            ObjectOrDBNull(c.CertifiedBy),
                            ObjectOrDBNull(c.VendorCpe),
                            false);
                    }

                    // The bulk copy writes into the temp table created through scope.Connection,
                    // so LegacyConnection and LegacyTransaction have to reach that same session
                    // and transaction; a local # table cannot be seen from any other session.
                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(scope.LegacyConnection, SqlBulkCopyOptions.Default, scope.LegacyTransaction))
                    {
                        bulkCopy.DestinationTableName = "#tmpCC";

                        foreach (DataColumn column in table.Columns)
                        {
                            // Mapping each column by name to the identically named destination
                            // column makes the copy independent of the column order inside #tmpCC.
                            bulkCopy.ColumnMappings.Add(column.ColumnName, column.ColumnName);
                        }

                        // After this await the whole batch sits in #tmpCC, and the three
                        // statements that follow compare tblCompany only against that staged copy.
                        await bulkCopy.WriteToServerAsync(table, token);

                        // Insert step: a staged company is new when no tblCompany row has its UID
                        // under the same certification. The stored certification is always the
                        // method argument, not the per-item CertifiedBy, and IsVendorCpeManual is
                        // written as false. Example: with UIDs 1 and 2 staged and only UID 1
                        // stored for this certification, only UID 2 is inserted. The
                        // commandTimeout of 300 is in seconds.
                        await scope.Connection.ExecuteAsync(new CommandDefinition(@"insert tblCompany (intCompanyUID, txtName, txtAddress1, txtAddress2, txtCity, txtZIP, txtState, txtWeb,
    txtPhone, bolProducer, bolReseller, bolPrint, intFlags, txtDescription, dteTimeStamp, bolValid,
    txtCertifiedBy, VendorCpe, IsVendorCpeManual)
select swl.intCompanyUID, swl.txtName, swl.txtAddress1, swl.txtAddress2, swl.txtCity, swl.txtZIP, swl.txtState, swl.txtWeb,
    swl.txtPhone, swl.bolProducer, swl.bolReseller, swl.bolPrint, swl.intFlags, swl.txtDescription, swl.dteTimeStamp, swl.bolValid,
    @certifiedBy, swl.VendorCpe, @IsVendorCpeManual
from #tmpCC swl
    left join tblCompany c on c.intCompanyUID = swl.intCompanyUID and c.txtCertifiedBy" + SqlCondNull(certifiedBy) + @"
where c.intCompanyId is null", new { certifiedBy, IsVendorCpeManual = false }, scope.Transaction, commandTimeout: 300, cancellationToken: token));

                        // Update step: rows with the same UID and certification are overwritten
                        // only when their dteTimeStamp differs from the staged one, so unchanged
                        // companies are not rewritten. Rows inserted by the previous statement
                        // already carry the staged timestamp and are skipped. txtCertifiedBy and
                        // IsVendorCpeManual are left as they are.
                        await scope.Connection.ExecuteAsync(new CommandDefinition(@"update c
set c.txtName = swl.txtName,
    c.txtAddress1 = swl.txtAddress1,
    c.txtAddress2 = swl.txtAddress2,
    c.txtCity = swl.txtCity,
    c.txtZIP = swl.txtZIP,
    c.txtState = swl.txtState,
    c.txtWeb = swl.txtWeb,
    c.txtPhone = swl.txtPhone,
    c.bolProducer = swl.bolProducer,
    c.bolReseller = swl.bolReseller,
    c.bolPrint = swl.bolPrint,
    c.intFlags = swl.intFlags,
    c.txtDescription = swl.txtDescription,
    c.dteTimeStamp = swl.dteTimeStamp,
    c.bolValid = swl.bolValid,
    c.VendorCpe = swl.VendorCpe
from #tmpCC swl
    join tblCompany c on c.intCompanyUID = swl.intCompanyUID and c.txtCertifiedBy" + SqlCondNull(certifiedBy) + @"
where c.dteTimeStamp != swl.dteTimeStamp",
                            new { certifiedBy }, transaction: scope.Transaction, commandTimeout: 300, cancellationToken: token));

                        // Invalidation step: every row of this certification whose UID is absent
                        // from the batch gets bolValid = 0; nothing is deleted. An empty list
                        // therefore marks all companies of this certification invalid. Example:
                        // stored UIDs 1, 2 and 3 with 1 and 2 staged leave UID 3 invalid.
                        await scope.Connection.ExecuteAsync(new CommandDefinition(@"update c
set c.bolValid = 0
from tblCompany c
    left join #tmpCC swl on swl.intCompanyUID = c.intCompanyUID
where c.txtCertifiedBy" + SqlCondNull(certifiedBy) + @"
    and swl.intCompanyUID is null",
                            new { certifiedBy }, transaction: scope.Transaction, commandTimeout: 300, cancellationToken: token));

                        // Commit happens only after all three statements have succeeded; true is
                        // returned only on this path.
                        scope.CommitTransaction();
                    }
                }
            }

            return true;
        }
        catch (OperationCanceledException)
        {
            // Cancellation raised as OperationCanceledException reaches here before
            // CommitTransaction, so none of the staged changes is committed.
            return false;
        }
    }

    /// <summary>
    /// Updates the products in the AM database asynchronously.
    /// </summary>
    /// <param name="list">The list of <see cref="SwLibProduct"/> items.</param>
    /// <param name="certifiedBy">The database's certification.</param>
    /// <param name="token">The <see cref="CancellationToken" />.</param>
    /// <returns><c>true</c> when the operation succeeds, <c>false</c> on cancellation.</returns>
    public async Task<bool> UpdateProductsAsync(List<SwLibProduct> list, string certifiedBy, CancellationToken token)
    {
        // As in UpdateCompaniesAsync, the logged count tolerates null but the row loop needs a
        // list.
        Log.Trace("{Count} {CertifiedBy}", list?.Count ?? 0, certifiedBy);

        try
        {
            token.ThrowIfCancellationRequested();

            using (IConnectionScope scope = dbContext.GetScope())
            {
                // One transaction covers staging, producer lookup, insert, update and
                // invalidation.
                scope.BeginTransaction();

                // lintProducerCompanyId arrives holding a company UID and is rewritten to an
                // internal company id before tblProduct is touched. The primary key on
                // intProductUID rejects a batch with a repeated product UID.
                await scope.Connection.ExecuteAsync(new CommandDefinition(
                    @"create table #tmpP (
    intProductUID int primary key,
    txtName nvarchar(255),
    txtVersion nvarchar(255),
    txtEdition nvarchar(255),
    txtPlatform nvarchar(255),
    lintLangId int,
    lintProducerCompanyId int,
    lintProductTypeId int,
    lintProductCategoryId int,
    SamTypeId int,
    ProductStateId int,
    txtDescription nvarchar(255),
    intFlags int,
    dteTimeStamp datetime,
    bolValid bit,
    txtCertifiedBy nvarchar(255),
    ProductCpe nvarchar(max),
    IsProductCpeManual bit
)",
                    transaction: scope.Transaction,
                    cancellationToken: token));

                // Column names must match #tmpP, because the bulk-copy mapping below pairs columns
                // by name.
                using (var table = new DataTable())
                {
                    table.Columns.Add("intProductUID", typeof(int));
                    table.Columns.Add("txtName", typeof(string));
                    table.Columns.Add("txtVersion", typeof(string));
                    table.Columns.Add("txtEdition", typeof(string));
                    table.Columns.Add("txtPlatform", typeof(string));
                    table.Columns.Add("lintLangId", typeof(int));
                    table.Columns.Add("lintProducerCompanyId", typeof(int));
                    table.Columns.Add("lintProductTypeId", typeof(int));
                    table.Columns.Add("lintProductCategoryId", typeof(int));
                    table.Columns.Add("SamTypeId", typeof(int));
                    table.Columns.Add("ProductStateId", typeof(int));
                    table.Columns.Add("txtDescription", typeof(string));
                    table.Columns.Add("intFlags", typeof(int));
                    table.Columns.Add("dteTimeStamp", typeof(DateTime));
                    table.Columns.Add("bolValid", typeof(bool));
                    table.Columns.Add("txtCertifiedBy", typeof(string));
                    table.Columns.Add("ProductCpe", typeof(string));
                    table.Columns.Add("IsProductCpeManual", typeof(bool));

                    // One row per product in list order, with a cancellation check for each item.
                    foreach (var p in list)
                    {
                        token.ThrowIfCancellationRequested();

                        // Nullable fields become DBNull, a null IsValid becomes true and
                        // IsProductCpeManual is always false. SamTypeId and StateId are cast to
                        // int, so those two columns always receive a value.
                        table.Rows.Add(
                            p.UID,
                            ObjectOrDBNull(p.Name),
                            ObjectOrDBNull(p.Version),
                            ObjectOrDBNull(p.Edition),
                            ObjectOrDBNull(p.Platform),
                            ObjectOrDBNull(p.LangId),
                            ObjectOrDBNull(p.ProducerCompanyUid),
                            ObjectOrDBNull(p.TypeId),
                            ObjectOrDBNull(p.CategoryId),
                            ObjectOrDBNull((int)p.SamTypeId),
                            ObjectOrDBNull((int)p.StateId),
                            ObjectOrDBNull(p.Description),
                            ObjectOrDBNull(p.Flags),
                            p.TimeStamp,
                            p.IsValid == null ? true : p.IsValid,
                            ObjectOrDBNull(p.CertifiedBy),
                            ObjectOrDBNull(p.ProductCpe),
                            false);
                    }

                    // Same session rule as for companies: the legacy connection and transaction
                    // must reach the session that created #tmpP.
                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(scope.LegacyConnection, SqlBulkCopyOptions.Default, scope.LegacyTransaction))
                    {
                        bulkCopy.DestinationTableName = "#tmpP";

                        foreach (DataColumn column in table.Columns)
                        {
                            bulkCopy.ColumnMappings.Add(column.ColumnName, column.ColumnName);
                        }

                        // After the copy, #tmpP holds the whole batch with producer UIDs still in
                        // lintProducerCompanyId.
                        await bulkCopy.WriteToServerAsync(table, token);

                        // Translates each producer UID to tblCompany.intCompanyId within the same
                        // certification. The left join sets the column to NULL when no such
                        // company exists, so the product is still stored, only without a producer.
                        // Example: producer UID 7 stored as company id 15 becomes 15, while an
                        // unknown UID 8 becomes NULL.
                        await scope.Connection.ExecuteAsync(new CommandDefinition(
                            @"update swl
set lintProducerCompanyId = c.intCompanyId
from #tmpP swl
    left join tblCompany c on c.intCompanyUID = swl.lintProducerCompanyId and c.txtCertifiedBy" + SqlCondNull(certifiedBy),
                            new { certifiedBy }, transaction: scope.Transaction, cancellationToken: token));

                        // Insert step: staged products whose UID has no tblProduct row under this
                        // certification are added with the argument certification and
                        // IsProductCpeManual = false.
                        await scope.Connection.ExecuteAsync(new CommandDefinition(@"insert tblProduct (intProductUID, txtName, txtVersion, txtEdition, txtPlatform, lintLangId, lintProducerCompanyId,
    lintProductTypeId, lintProductCategoryId, SamTypeId, ProductStateId, txtDescription, intFlags, dteTimeStamp, bolValid, txtCertifiedBy,
    ProductCpe, IsProductCpeManual)
select swl.intProductUID, swl.txtName, swl.txtVersion, swl.txtEdition, swl.txtPlatform, swl.lintLangId, swl.lintProducerCompanyId,
    swl.lintProductTypeId, swl.lintProductCategoryId, swl.SamTypeId, swl.ProductStateId, swl.txtDescription, swl.intFlags, swl.dteTimeStamp,
    swl.bolValid, @certifiedBy, swl.ProductCpe, @IsProductCpeManual
from #tmpP swl
    left join tblProduct p on p.intProductUID = swl.intProductUID and p.txtCertifiedBy" + SqlCondNull(certifiedBy) + @"
where p.intProductId is null", new { certifiedBy, IsProductCpeManual = false }, scope.Transaction, commandTimeout: 300, cancellationToken: token));

                        // Update step, applied only to rows whose dteTimeStamp differs from the
                        // staged one. SamTypeId, ProductStateId, txtCertifiedBy and
                        // IsProductCpeManual are written only at insert; this statement leaves
                        // them unchanged.
                        await scope.Connection.ExecuteAsync(new CommandDefinition(
                            @"update p
set p.txtName = swl.txtName,
    p.txtVersion = swl.txtVersion,
    p.txtEdition = swl.txtEdition,
    p.txtPlatform = swl.txtPlatform,
    p.lintLangId = swl.lintLangId,
    p.lintProducerCompanyId = swl.lintProducerCompanyId,
    p.lintProductTypeId = swl.lintProductTypeId,
    p.lintProductCategoryId = swl.lintProductCategoryId,
    p.txtDescription = swl.txtDescription,
    p.intFlags = swl.intFlags,
    p.dteTimeStamp = swl.dteTimeStamp,
    p.bolValid = swl.bolValid,
    p.ProductCpe = swl.ProductCpe
from #tmpP swl
    join tblProduct p on p.intProductUID = swl.intProductUID and p.txtCertifiedBy" + SqlCondNull(certifiedBy) + @"
where p.dteTimeStamp != swl.dteTimeStamp",
                            new { certifiedBy }, transaction: scope.Transaction, commandTimeout: 300, cancellationToken: token));

                        // Invalidation: products of this certification missing from the batch get
                        // bolValid = 0, and an empty list invalidates all of them. No row is
                        // deleted, so packs and images that point at these products keep their
                        // ids.
                        await scope.Connection.ExecuteAsync(new CommandDefinition(
                            @"update p
set p.bolValid = 0
from tblProduct p
    left join #tmpP swl on swl.intProductUID = p.intProductUID
where p.txtCertifiedBy" + SqlCondNull(certifiedBy) + @"
    and swl.intProductUID is null",
                            new { certifiedBy }, transaction: scope.Transaction, commandTimeout: 300, cancellationToken: token));

                        // Commit only after all steps succeed.
                        scope.CommitTransaction();
                    }
                }
            }

            return true;
        }
        catch (OperationCanceledException)
        {
            // A cancelled run returns false without reaching the commit.
            return false;
        }
    }

    /// <summary>
    /// Substitutes database products asynchronously.
    /// </summary>
    /// <param name="token">The <see cref="CancellationToken" />.</param>
    /// <returns><c>true</c> when the operation succeeds, <c>false</c> on cancellation.</returns>
    public async Task<bool> SubstituteProductsAsync(CancellationToken token)
    {
        Log.Trace("");

        // Unlike the Update methods, cancellation is tested here and after the batch with
        // IsCancellationRequested rather than by throwing.
        if (token.IsCancellationRequested)
        {
            return false;
        }

        // The whole substitution is one SQL batch. It first builds #t, which maps an old product
        // id to a new one: an old product qualifies when its txtDescription equals
        // @substituteMark, its intFlags is positive and equals another product's UID, and both
        // carry the @alcCert certification. Example: product id 10 with intFlags 500 and product
        // id 20 with UID 500 give the pair (10, 20).
        using (IConnectionScope scope = dbContext.GetScope())
        {
            // All repointing runs in the transaction begun below, and only SqlException gets an
            // explicit rollback before being rethrown; other exceptions leave the block without
            // reaching the commit.
            try
            {
                // MERGE example: in LicDowngrade, LicHistId 5 holds products 10 and 11, both
                // mapped to 20 in #t. ROW_NUMBER ordered by old id gives 10 the number 1, so that
                // row becomes (5, 20) and (5, 11) is deleted; had (5, 20) already existed, both
                // old rows would be deleted. tblInstHist applies this only to rows with
                // Uninstalled IS NULL.
                scope.BeginTransaction();

                // After #t, the batch reads INFORMATION_SCHEMA to find each foreign-key column
                // that references tblProduct.intProductId, except the listed tables, and runs a
                // dynamic UPDATE per column swapping old ids for new ones; each #tables row is
                // deleted after use so the WHILE loop ends. The excluded tables, apart from
                // ProductCust, are handled by the MERGE statements instead, which update or delete
                // so no duplicate key pair arises; ProductCust is left unchanged.
                await scope.Connection.ExecuteAsync(new CommandDefinition(@"CREATE TABLE #t (oID int PRIMARY KEY, nID int)
INSERT #t (oID, nID)
	SELECT
		po.intProductId,
		pn.intProductId
	FROM tblProduct AS po
		JOIN tblProduct AS pn ON pn.intProductUID = po.intFlags
	WHERE po.intFlags > 0
		AND po.txtDescription = @substituteMark
		AND po.txtCertifiedBy = @alcCert
		AND pn.txtCertifiedBy = @alcCert

CREATE TABLE #tables (Id int identity(1,1), TableName varchar(128), ColumnName varchar(128))
INSERT #tables (TableName, ColumnName)
	SELECT 
		R.TABLE_NAME,R.COLUMN_NAME
	FROM INFORMATION_SCHEMA.CONSTRAINT_COLUMN_USAGE U
		INNER JOIN INFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS FK
			ON U.CONSTRAINT_CATALOG = FK.UNIQUE_CONSTRAINT_CATALOG
				AND U.CONSTRAINT_SCHEMA = FK.UNIQUE_CONSTRAINT_SCHEMA
				AND U.CONSTRAINT_NAME = FK.UNIQUE_CONSTRAINT_NAME
		INNER JOIN INFORMATION_SCHEMA.CONSTRAINT_COLUMN_USAGE R
			ON R.CONSTRAINT_CATALOG = FK.CONSTRAINT_CATALOG
				AND R.CONSTRAINT_SCHEMA = FK.CONSTRAINT_SCHEMA
				AND R.CONSTRAINT_NAME = FK.CONSTRAINT_NAME
	WHERE U.COLUMN_NAME = 'intProductId'
	  AND U.TABLE_NAME = 'tblProduct'
	  AND R.TABLE_NAME NOT IN ('ProductCust', 'LicDowngrade', 'LicProductCoverage', 'tblInstHist', 'tblInstTrial',
		'tblLicTrans', 'tblProductPack', 'tNodeProduct', 'tSwProfileProduct')

DECLARE @cmd varchar(max),	@tableName varchar(max), @columnName varchar(max), @id int

WHILE (EXISTS(SELECT * FROM #tables))
BEGIN
	SELECT TOP 1 @id = Id,	@tableName = TableName, @columnName = ColumnName FROM #tables
	SET @cmd = '
UPDATE t SET t.' + @columnName + ' = tmp.nID
FROM ' + @tableName + ' AS t
JOIN #t AS tmp ON tmp.oID = t.' + @columnName

	EXEC(@cmd)

	DELETE FROM #tables WHERE Id = @id
END

-- nahrazeni ProductId v ostatnich tabulkach tak, aby nevznikaly duplicitni radky

-- LicDowngrade
MERGE LicDowngrade AS target
USING
(
    SELECT t1.LicHistId, t1.ProductId, tmp.nID, t2.LicHistId AS ExistingId,
		ROW_NUMBER() OVER (PARTITION BY t1.LicHistId, tmp.nID ORDER BY t1.ProductId) AS RowNumber
    FROM LicDowngrade AS t1
    INNER JOIN #t AS tmp ON tmp.oID = t1.ProductId
    LEFT JOIN LicDowngrade AS t2 ON t2.LicHistId = t1.LicHistId AND t2.ProductId = tmp.nID
) AS source ON source.LicHistId = target.LicHistId AND source.ProductId = target.ProductId
WHEN MATCHED AND (source.ExistingId IS NULL AND source.RowNumber = 1) THEN
    UPDATE SET ProductId = source.nID
WHEN MATCHED AND (source.ExistingId IS NOT NULL OR source.RowNumber > 1) THEN
    DELETE;

-- LicProductCoverage
MERGE LicProductCoverage AS target
USING
(
    SELECT t1.LicHistId, t1.ProductId, tmp.nID, t2.LicHistId AS ExistingId,
		ROW_NUMBER() OVER (PARTITION BY t1.LicHistId, tmp.nID ORDER BY t1.ProductId) AS RowNumber
    FROM LicProductCoverage AS t1
    INNER JOIN #t AS tmp ON tmp.oID = t1.ProductId
    LEFT JOIN LicProductCoverage AS t2 ON t2.LicHistId = t1.LicHistId AND t2.ProductId = tmp.nID
) AS source ON source.LicHistId = target.LicHistId AND source.ProductId = target.ProductId
WHEN MATCHED AND (source.ExistingId IS NULL AND source.RowNumber = 1) THEN
    UPDATE SET ProductId = source.nID
WHEN MATCHED AND (source.ExistingId IS NOT NULL OR source.RowNumber > 1) THEN
    DELETE;

-- tblInstHist - nahrazuje jenom nainstalované (t1.Uninstalled IS NULL)
MERGE tblInstHist AS target
USING
(
    SELECT t1.lintComputerNodeId, t1.lintProductId, tmp.nID, t2.lintComputerNodeId AS ExistingId,
		ROW_NUMBER() OVER (PARTITION BY t1.lintComputerNodeId, tmp.nID ORDER BY t1.lintProductId) AS RowNumber
    FROM tblInstHist AS t1
    INNER JOIN #t AS tmp ON tmp.oID = t1.lintProductId
    LEFT JOIN tblInstHist AS t2 ON t2.lintComputerNodeId = t1.lintComputerNodeId AND t2.lintProductId = tmp.nID AND t2.Uninstalled IS NULL
	WHERE t1.Uninstalled IS NULL
) AS source ON source.lintComputerNodeId = target.lintComputerNodeId AND source.lintProductId = target.lintProductId AND target.Uninstalled IS NULL
WHEN MATCHED AND (source.ExistingId IS NULL AND source.RowNumber = 1) THEN
    UPDATE SET lintProductId = source.nID
WHEN MATCHED AND (source.ExistingId IS NOT NULL OR source.RowNumber > 1) THEN
    DELETE;

-- tblInstTrial
MERGE tblInstTrial AS target
USING
(
    SELECT t1.lintComputerNodeId, t1.lintProductId, tmp.nID, t2.lintComputerNodeId AS ExistingId,
		ROW_NUMBER() OVER (PARTITION BY t1.lintComputerNodeId, tmp.nID ORDER BY t1.lintProductId) AS RowNumber
    FROM tblInstTrial AS t1
    INNER JOIN #t AS tmp ON tmp.oID = t1.lintProductId
    LEFT JOIN tblInstTrial AS t2 ON t2.lintComputerNodeId = t1.lintComputerNodeId AND t2.lintProductId = tmp.nID
) AS source ON source.lintComputerNodeId = target.lintComputerNodeId AND source.lintProductId = target.lintProductId
WHEN MATCHED AND (source.ExistingId IS NULL AND source.RowNumber = 1) THEN
    UPDATE SET lintProductId = source.nID
WHEN MATCHED AND (source.ExistingId IS NOT NULL OR source.RowNumber > 1) THEN
    DELETE;

-- tblLicTrans
MERGE tblLicTrans AS target
USING
(
    SELECT t1.NodeId, t1.lintProductId, tmp.nID, t2.NodeId AS ExistingId,
		ROW_NUMBER() OVER (PARTITION BY t1.NodeId, tmp.nID ORDER BY t1.lintProductId) AS RowNumber
    FROM tblLicTrans AS t1
    INNER JOIN #t AS tmp ON tmp.oID = t1.lintProductId
    LEFT JOIN tblLicTrans AS t2 ON t2.NodeId = t1.NodeId AND t2.lintProductId = tmp.nID
) AS source ON source.NodeId = target.NodeId AND source.lintProductId = target.lintProductId
WHEN MATCHED AND (source.ExistingId IS NULL AND source.RowNumber = 1) THEN
    UPDATE SET lintProductId = source.nID
WHEN MATCHED AND (source.ExistingId IS NOT NULL OR source.RowNumber > 1) THEN
    DELETE;

-- tblProductPack
MERGE tblProductPack AS target
USING
(
    SELECT t1.lintProductPackId, t1.lintProductId, tmp.nID, t2.lintProductPackId AS ExistingId,
		ROW_NUMBER() OVER (PARTITION BY t1.lintProductPackId, tmp.nID ORDER BY t1.lintProductId) AS RowNumber
    FROM tblProductPack AS t1
    INNER JOIN #t AS tmp ON tmp.oID = t1.lintProductId
    LEFT JOIN tblProductPack AS t2 ON t2.lintProductPackId = t1.lintProductPackId AND t2.lintProductId = tmp.nID
) AS source ON source.lintProductPackId = target.lintProductPackId AND source.lintProductId = target.lintProductId
WHEN MATCHED AND (source.ExistingId IS NULL AND source.RowNumber = 1) THEN
    UPDATE SET lintProductId = source.nID
WHEN MATCHED AND (source.ExistingId IS NOT NULL OR source.RowNumber > 1) THEN
    DELETE;

-- tNodeProduct
MERGE tNodeProduct AS target
USING
(
    SELECT t1.liNodeId, t1.liProductId, tmp.nID, t2.liNodeId AS ExistingId,
		ROW_NUMBER() OVER (PARTITION BY t1.liNodeId, tmp.nID ORDER BY t1.liProductId) AS RowNumber
    FROM tNodeProduct AS t1
    INNER JOIN #t AS tmp ON tmp.oID = t1.liProductId
    LEFT JOIN tNodeProduct AS t2 ON t2.liNodeId = t1.liNodeId AND t2.liProductId = tmp.nID
) AS source ON source.liNodeId = target.liNodeId AND source.liProductId = target.liProductId
WHEN MATCHED AND (source.ExistingId IS NULL AND source.RowNumber = 1) THEN
    UPDATE SET liProductId = source.nID
WHEN MATCHED AND (source.ExistingId IS NOT NULL OR source.RowNumber > 1) THEN
    DELETE;

-- tSwProfileProduct
MERGE tSwProfileProduct AS target
USING
(
    SELECT t1.liSwProfileId, t1.liProductId, tmp.nID, t2.liSwProfileId AS ExistingId,
		ROW_NUMBER() OVER (PARTITION BY t1.liSwProfileId, tmp.nID ORDER BY t1.liProductId) AS RowNumber
    FROM tSwProfileProduct AS t1
    INNER JOIN #t AS tmp ON tmp.oID = t1.liProductId
    LEFT JOIN tSwProfileProduct AS t2 ON t2.liSwProfileId = t1.liSwProfileId AND t2.liProductId = tmp.nID
) AS source ON source.liSwProfileId = target.liSwProfileId AND source.liProductId = target.liProductId
WHEN MATCHED AND (source.ExistingId IS NULL AND source.RowNumber = 1) THEN
    UPDATE SET liProductId = source.nID
WHEN MATCHED AND (source.ExistingId IS NOT NULL OR source.RowNumber > 1) THEN
    DELETE;",
                    new { alcCert = "__ALC__", substituteMark = "-SUBSTITUTE-" },
                    transaction: scope.Transaction,
                    cancellationToken: token));


                // Cancellation is only observed after the whole batch has run; a token set by then
                // rolls back every change and reports false.
                if (token.IsCancellationRequested)
                {
                    scope.RollbackTransaction();
                    return false;
                }

                // Commit publishes all repointed references and deletions at once.
                scope.CommitTransaction();
            }
            catch (SqlException)
            {
                // Roll back before letting the SQL error reach the caller.
                scope.RollbackTransaction();
                throw;
            }
        }

        // true means the batch committed, including the case where #t was empty and nothing
        // changed.
        return true;
    }

    /// <summary>
    /// Updates the product packs in the AM database asynchronously.
    /// </summary>
    /// <param name="list">The list of <see cref="SwLibProductPack"/> items.</param>
    /// <param name="certifiedBy">The database's certification.</param>
    /// <param name="token">The <see cref="CancellationToken" />.</param>
    /// <returns><c>true</c> when the operation succeeds, <c>false</c> on cancellation.</returns>
    public async Task<bool> UpdateProductPacksAsync(List<SwLibProductPack> list, string certifiedBy, CancellationToken token)
    {
        Log.Trace("{Count} {CertifiedBy}", list?.Count ?? 0, certifiedBy);

        try
        {
            token.ThrowIfCancellationRequested();

            using (IConnectionScope scope = dbContext.GetScope())
            {
                // The whole rebuild, including the possible wipe below, is one transaction.
                scope.BeginTransaction();

                // Pokud v tabulce jsou duplicity, smazat tabulku (kvuli chybe v pravidlech z 3.4.2017)

                int count = await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(
                @"select count(*) cnt 
from(
    select lintProductPackId, lintProductId
    from tblProductPack
    group by lintProductPackId, lintProductId
    having count(*)>1
) t", transaction: scope.Transaction, cancellationToken: token));

                // count is the number of (pack, product) pairs that occur more than once in
                // tblProductPack. Example: pair (3, 9) stored twice and every other pair once
                // gives count 1, which triggers the delete.
                if (count > 0)
                {
                    // The delete has no filter, so rows of every certification are removed; the
                    // insert further down then reloads only the pairs in this batch.
                    await scope.Connection.ExecuteAsync(new CommandDefinition(
                    "delete from tblProductPack",
                    transaction: scope.Transaction, cancellationToken: token));
                }

                // #tmpPP has no primary key; packId and prodId start as product UIDs and are
                // turned into internal product ids below.
                await scope.Connection.ExecuteAsync(new CommandDefinition(
                    @"create table #tmpPP (
    packId int,
    prodId int,
    dteTimeStamp datetime,
    valid bit,
    certifiedBy nvarchar(255)
)",
                    transaction: scope.Transaction, cancellationToken: token));

                // Names must match #tmpPP, because the bulk-copy mapping pairs columns by name.
                using (var table = new DataTable())
                {
                    table.Columns.Add("packId", typeof(int));
                    table.Columns.Add("prodId", typeof(int));
                    table.Columns.Add("dteTimeStamp", typeof(DateTime));
                    table.Columns.Add("valid", typeof(bool));
                    table.Columns.Add("certifiedBy", typeof(string));

                    // One row per pack entry in list order, with a cancellation check for each
                    // item.
                    foreach (var p in list)
                    {
                        token.ThrowIfCancellationRequested();

                        // ProductPackUid and ProductUid are staged as UIDs, a null IsValid becomes
                        // true and a null CertifiedBy becomes DBNull.
                        table.Rows.Add(
                            p.ProductPackUid,
                            p.ProductUid,
                            p.TimeStamp,
                            p.IsValid == null ? true : p.IsValid,
                            ObjectOrDBNull(p.CertifiedBy));
                    }

                    // The bulk copy must reach the same session and transaction that created
                    // #tmpPP.
                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(scope.LegacyConnection, SqlBulkCopyOptions.Default, scope.LegacyTransaction))
                    {
                        bulkCopy.DestinationTableName = "#tmpPP";

                        foreach (DataColumn column in table.Columns)
                        {
                            bulkCopy.ColumnMappings.Add(column.ColumnName, column.ColumnName);
                        }

                        await bulkCopy.WriteToServerAsync(table, token);

                        // Both UIDs resolve through tblProduct under the same certification, and a
                        // UID without a matching product becomes NULL. Example: pack UID 300 and
                        // product UID 301 stored as ids 12 and 13 turn the staged row into (12,
                        // 13).
                        await scope.Connection.ExecuteAsync(new CommandDefinition(
                            @"update swl 
set packId = pack.intProductId, prodId = prod.intProductId
from #tmpPP swl
    left join tblProduct pack on pack.intProductUID = swl.packId and pack.txtCertifiedBy" + SqlCondNull(certifiedBy) + @"
    left join tblProduct prod on prod.intProductUID = swl.prodId and prod.txtCertifiedBy" + SqlCondNull(certifiedBy),
                            new { certifiedBy }, transaction: scope.Transaction, cancellationToken: token));

                        // Rows whose pack or product did not resolve are dropped, so they are
                        // neither inserted nor counted as present by the invalidation step.
                        await scope.Connection.ExecuteAsync(new CommandDefinition(
                            @"delete from #tmpPP where packId is null or prodId is null",
                            transaction: scope.Transaction, cancellationToken: token));

                        // Insert step: a pair is new when no tblProductPack row has the same pack
                        // and product ids, whatever its certification; new rows get the argument
                        // certification.
                        await scope.Connection.ExecuteAsync(new CommandDefinition(
                            @"insert into tblProductPack (lintProductPackId, lintProductId, dteTimeStamp, bolValid, txtCertifiedBy)
select t.packId, t.prodId, t.dteTimeStamp, t.valid, @certifiedBy
from #tmpPP t
    left join tblProductPack pp on pp.lintProductPackId = t.packId and pp.lintProductId = t.prodId
where pp.lintProductPackId is null",
                            new { certifiedBy }, scope.Transaction, commandTimeout: 300, cancellationToken: token));

                        // Invalidation: pairs of this certification absent from the staged batch
                        // get bolValid = 0. An empty list, or one whose UIDs all fail to resolve,
                        // invalidates every pair of this certification.
                        await scope.Connection.ExecuteAsync(new CommandDefinition(
                            @"update pp 
set pp.bolValid=0
from tblProductPack pp
    left join #tmpPP t on pp.lintProductPackId=t.packId and pp.lintProductId=t.prodId
where pp.txtCertifiedBy" + SqlCondNull(certifiedBy) + @"
    and t.packId is null", new { certifiedBy }, transaction: scope.Transaction, commandTimeout: 300, cancellationToken: token));

                        // Update step: matching pairs take the staged validity and timestamp only
                        // when the timestamp differs. This statement has no certification filter,
                        // so it also matches pairs stored under another certification.
                        await scope.Connection.ExecuteAsync(new CommandDefinition(
                            @"update pp
set pp.bolValid = t.valid,
    pp.dteTimeStamp = t.dteTimeStamp
from tblProductPack pp
    join #tmpPP t on t.prodId = pp.lintProductId and t.packId = pp.lintProductPackId
where pp.dteTimeStamp != t.dteTimeStamp",
                            transaction: scope.Transaction, commandTimeout: 300, cancellationToken: token));

                        // Commit after the wipe check, insert, invalidation and update have all
                        // succeeded.
                        scope.CommitTransaction();
                    }
                }
            }

            return true;
        }
        catch (OperationCanceledException)
        {
            // A cancelled run returns false and commits nothing, including the possible wipe.
            return false;
        }
    }

    /// <summary>
    /// Updates the registry images in the AM database asynchronously.
    /// </summary>
    /// <param name="list">The list of <see cref="SwLibRegImage"/> items.</param>
    /// <param name="certifiedBy">The database's certification.</param>
    /// <param name="token">The <see cref="CancellationToken" />.</param>
    /// <returns><c>true</c> when the operation succeeds, <c>false</c> on cancellation.</returns>
    public async Task<bool> UpdateRegImagesAsync(List<SwLibRegImage> list, string certifiedBy, CancellationToken token)
    {
        Log.Trace("{Count} {CertifiedBy}", list?.Count ?? 0, certifiedBy);

        try
        {
            token.ThrowIfCancellationRequested();

            using (IConnectionScope scope = dbContext.GetScope())
            {
                // One transaction covers staging, product lookup and the three write steps.
                scope.BeginTransaction();

                // #tmpRI mirrors tblRegImage and is keyed on intRegImageUID, so a repeated UID in
                // the list makes the bulk copy fail; lintProductId is staged as a product UID.
                await scope.Connection.ExecuteAsync(new CommandDefinition(
                    @"create table #tmpRI 
(
    intRegImageUID int primary key, 
    txtDisplayName nvarchar(255), 
    txtDisplayVersion nvarchar(255),
    intVersionMajorLo int,
    intVersionMajorHi int,
    intVersionMinorLo int,
    intVersionMinorHi int,
    intLanguage int,
    txtPublisher nvarchar(255),
    txtComments nvarchar(255),
    txtPath nvarchar(255),
    bolProductKey bit,
    intOrder int,
    lintProductId int,
    intFlags int,
    dteTimeStamp datetime,
    bolValid bit,
    txtCertifiedBy nvarchar(255)
)",
                    transaction: scope.Transaction, cancellationToken: token));

                // Names must match #tmpRI for the by-name bulk-copy mapping.
                using (var table = new DataTable())
                {
                    table.Columns.Add("intRegImageUID", typeof(int));
                    table.Columns.Add("txtDisplayName", typeof(string));
                    table.Columns.Add("txtDisplayVersion", typeof(string));
                    table.Columns.Add("intVersionMajorLo", typeof(int));
                    table.Columns.Add("intVersionMajorHi", typeof(int));
                    table.Columns.Add("intVersionMinorLo", typeof(int));
                    table.Columns.Add("intVersionMinorHi", typeof(int));
                    table.Columns.Add("intLanguage", typeof(int));
                    table.Columns.Add("txtPublisher", typeof(string));
                    table.Columns.Add("txtComments", typeof(string));
                    table.Columns.Add("txtPath", typeof(string));
                    table.Columns.Add("bolProductKey", typeof(bool));
                    table.Columns.Add("intOrder", typeof(int));
                    table.Columns.Add("lintProductId", typeof(int));
                    table.Columns.Add("intFlags", typeof(int));
                    table.Columns.Add("dteTimeStamp", typeof(DateTime));
                    table.Columns.Add("bolValid", typeof(bool));
                    table.Columns.Add("txtCertifiedBy", typeof(string));

                    // One row per registry image in list order, with a cancellation check for each
                    // item.
                    foreach (var r in list)
                    {
                        token.ThrowIfCancellationRequested();

                        // IsKeyRule and ProductUid are passed as they are, a null IsValid becomes
                        // true, and other nullable fields become DBNull.
                        table.Rows.Add(
                            r.UID,
                            ObjectOrDBNull(r.DisplayName),
                            ObjectOrDBNull(r.DisplayVersion),
                            ObjectOrDBNull(r.VersionMajorLo),
                            ObjectOrDBNull(r.VersionMajorHi),
                            ObjectOrDBNull(r.VersionMinorLo),
                            ObjectOrDBNull(r.VersionMinorHi),
                            ObjectOrDBNull(r.LanguageLcid),
                            ObjectOrDBNull(r.Publisher),
                            ObjectOrDBNull(r.Comments),
                            ObjectOrDBNull(r.Path),
                            r.IsKeyRule,
                            ObjectOrDBNull(r.Order),
                            r.ProductUid,
                            ObjectOrDBNull(r.Flags),
                            r.TimeStamp,
                            r.IsValid == null ? true : r.IsValid,
                            ObjectOrDBNull(r.CertifiedBy));
                    }

                    // The bulk copy must reach the same session and transaction that created
                    // #tmpRI.
                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(scope.LegacyConnection, SqlBulkCopyOptions.Default, scope.LegacyTransaction))
                    {
                        bulkCopy.DestinationTableName = "#tmpRI";

                        foreach (DataColumn column in table.Columns)
                        {
                            bulkCopy.ColumnMappings.Add(column.ColumnName, column.ColumnName);
                        }

                        await bulkCopy.WriteToServerAsync(table, token);

                        // Converts each product UID to the internal product id under the same
                        // certification; unmatched UIDs become NULL.
                        await scope.Connection.ExecuteAsync(new CommandDefinition(
                            @"update swl 
    set lintProductId = p.intProductId
from #tmpRI swl
    left join tblProduct p on p.intProductUID = swl.lintProductId and p.txtCertifiedBy" + SqlCondNull(certifiedBy),
                            new { certifiedBy }, transaction: scope.Transaction, cancellationToken: token));

                        // Images whose product could not be resolved are discarded, so they are
                        // not inserted, and if already stored they are invalidated below.
                        await scope.Connection.ExecuteAsync(new CommandDefinition(
                            @"delete from #tmpRI where lintProductId is null",
                            transaction: scope.Transaction, cancellationToken: token));

                        // The insert has no column list, so the select order must match the column
                        // order of tblRegImage, ending with the certification argument and the
                        // resolved product id. A staged image is new when its UID has no row under
                        // this certification.
                        await scope.Connection.ExecuteAsync(new CommandDefinition(@"insert tblRegImage
select swl.intRegImageUID, swl.txtDisplayName, swl.txtDisplayVersion, swl.intVersionMajorLo, swl.intVersionMinorLo, swl.intVersionMajorHi,
    swl.intVersionMinorHi, swl.intLanguage, swl.txtPublisher, swl.txtComments, swl.txtPath, swl.bolProductKey, swl.intOrder, swl.intFlags, 
    swl.dteTimeStamp, swl.bolValid, @certifiedBy, swl.lintProductId
from #tmpRI swl
    left join tblRegImage ri on ri.intRegImageUID = swl.intRegImageUID and ri.txtCertifiedBy" + SqlCondNull(certifiedBy) + @"
where ri.intRegImageId is null",
                            new { certifiedBy }, scope.Transaction, commandTimeout: 300, cancellationToken: token));

                        // Rewrites every mapped column, including the product link, when the
                        // stored timestamp differs from the staged one.
                        await scope.Connection.ExecuteAsync(new CommandDefinition(
                            @"update ri set 
    ri.txtDisplayName = swl.txtDisplayName,
    ri.txtDisplayVersion = swl.txtDisplayVersion,
    ri.intVersionMajorLo = swl.intVersionMajorLo,
    ri.intVersionMajorHi = swl.intVersionMajorHi,
    ri.intVersionMinorLo = swl.intVersionMinorLo,
    ri.intVersionMinorHi = swl.intVersionMinorHi,
    ri.intLanguage = swl.intLanguage,
    ri.txtPublisher = swl.txtPublisher,
    ri.txtComments = swl.txtComments,
    ri.txtPath = swl.txtPath,
    ri.bolProductKey = swl.bolProductKey,
    ri.intOrder = swl.intOrder,
    ri.lintProductId = swl.lintProductId,
    ri.intFlags = swl.intFlags,
    ri.dteTimeStamp = swl.dteTimeStamp,
    ri.bolValid = swl.bolValid
from #tmpRI swl
    join tblRegImage ri on ri.intRegImageUID = swl.intRegImageUID and ri.txtCertifiedBy" + SqlCondNull(certifiedBy) + @"
where ri.dteTimeStamp!=swl.dteTimeStamp", new { certifiedBy }, transaction: scope.Transaction, commandTimeout: 300, cancellationToken: token));

                        // Stored images of this certification whose UID is missing from the staged
                        // batch get bolValid = 0; an empty list invalidates them all.
                        await scope.Connection.ExecuteAsync(new CommandDefinition(
                            @"    update ri
    set ri.bolValid = 0
    from tblRegImage ri
        left join #tmpRI swl on swl.intRegImageUID = ri.intRegImageUID
    where ri.txtCertifiedBy" + SqlCondNull(certifiedBy) + @"
        and swl.intRegImageUID is null",
                            new { certifiedBy }, transaction: scope.Transaction, commandTimeout: 300, cancellationToken: token));

                        // Commit after all steps succeed.
                        scope.CommitTransaction();
                    }
                }
            }

            return true;
        }
        catch (OperationCanceledException)
        {
            // A cancelled run returns false without committing.
            return false;
        }
    }

    /// <summary>
    /// Updates the file images in the AM database asynchronously.
    /// </summary>
    /// <param name="list">The list of <see cref="SwLibFileImage"/> items.</param>
    /// <param name="certifiedBy">The database's certification.</param>
    /// <param name="token">The <see cref="CancellationToken" />.</param>
    /// <returns><c>true</c> when the operation succeeds, <c>false</c> on cancellation.</returns>
    public async Task<bool> UpdateFileImagesAsync(List<SwLibFileImage> list, string certifiedBy, CancellationToken token)
    {
        Log.Trace("{Count} {CertifiedBy}", list?.Count ?? 0, certifiedBy);

        try
        {
            token.ThrowIfCancellationRequested();

            using (IConnectionScope scope = dbContext.GetScope())
            {
                scope.BeginTransaction();

                // #tmpFI has no primary key, unlike the company, product and registry-image temp
                // tables, so repeated UIDs are staged as separate rows; lintProductId holds a
                // product UID until it is resolved.
                await scope.Connection.ExecuteAsync(new CommandDefinition(@"create table #tmpFI (
    intFileImageUID int,
    txtName nvarchar(255),
    txtExt nvarchar(255),
    intSize int,
    intFileVersionMSLo int,
    intFileVersionMSHi int,
    intFileVersionLSLo int,
    intFileVersionLSHi int,
    intProductVersionMSLo int,
    intProductVersionMSHi int,
    intProductVersionLSLo int,
    intProductVersionLSHi int,
    intLanguage int,
    intCodePage int,
    txtComments nvarchar(255),
    txtCompanyName nvarchar(255),
    txtFileDescription nvarchar(255),
    txtFileVersion nvarchar(255),
    txtInternalName nvarchar(255),
    txtLegalCopyright nvarchar(255),
    txtLegalTrademarks nvarchar(255),
    txtOriginalFilename nvarchar(255),
    txtProductName nvarchar(255),
    txtProductVersion nvarchar(255),
    txtPrivateBuild nvarchar(255),
    txtSpecialBuild nvarchar(255),
    bolProductKey bit,
    intOrder int,
    intFlags int,
    dteTimeStamp datetime,
    bolValid bit,
    txtCertifiedBy nvarchar(255),
    lintProductId int
)",
                    transaction: scope.Transaction, cancellationToken: token));

                // Names must match #tmpFI for the by-name bulk-copy mapping.
                using (var table = new DataTable())
                {
                    table.Columns.Add("intFileImageUID", typeof(int));
                    table.Columns.Add("txtName", typeof(string));
                    table.Columns.Add("txtExt", typeof(string));
                    table.Columns.Add("intSize", typeof(int));
                    table.Columns.Add("intFileVersionMSLo", typeof(int));
                    table.Columns.Add("intFileVersionMSHi", typeof(int));
                    table.Columns.Add("intFileVersionLSLo", typeof(int));
                    table.Columns.Add("intFileVersionLSHi", typeof(int));
                    table.Columns.Add("intProductVersionMSLo", typeof(int));
                    table.Columns.Add("intProductVersionMSHi", typeof(int));
                    table.Columns.Add("intProductVersionLSLo", typeof(int));
                    table.Columns.Add("intProductVersionLSHi", typeof(int));
                    table.Columns.Add("intLanguage", typeof(int));
                    table.Columns.Add("intCodePage", typeof(int));
                    table.Columns.Add("txtComments", typeof(string));
                    table.Columns.Add("txtCompanyName", typeof(string));
                    table.Columns.Add("txtFileDescription", typeof(string));
                    table.Columns.Add("txtFileVersion", typeof(string));
                    table.Columns.Add("txtInternalName", typeof(string));
                    table.Columns.Add("txtLegalCopyright", typeof(string));
                    table.Columns.Add("txtLegalTrademarks", typeof(string));
                    table.Columns.Add("txtOriginalFilename", typeof(string));
                    table.Columns.Add("txtProductName", typeof(string));
                    table.Columns.Add("txtProductVersion", typeof(string));
                    table.Columns.Add("txtPrivateBuild", typeof(string));
                    table.Columns.Add("txtSpecialBuild", typeof(string));
                    table.Columns.Add("bolProductKey", typeof(bool));
                    table.Columns.Add("intOrder", typeof(int));
                    table.Columns.Add("intFlags", typeof(int));
                    table.Columns.Add("dteTimeStamp", typeof(DateTime));
                    table.Columns.Add("bolValid", typeof(bool));
                    table.Columns.Add("txtCertifiedBy", typeof(string));
                    table.Columns.Add("lintProductId", typeof(int));

                    // One row per file image in list order, with a cancellation check for each
                    // item.
                    foreach (var f in list)
                    {
                        token.ThrowIfCancellationRequested();

                        // Argument order follows the columns above; IsKeyRule and ProductUid go in
                        // unchanged, a null IsValid becomes true, and every other nullable field
                        // becomes DBNull.
                        table.Rows.Add(
                            f.UID,
                            ObjectOrDBNull(f.Name),
                            ObjectOrDBNull(f.Ext),
                            ObjectOrDBNull(f.Size),
                            ObjectOrDBNull(f.FileVerMsLo),
                            ObjectOrDBNull(f.FileVerMsHi),
                            ObjectOrDBNull(f.FileVerLsLo),
                            ObjectOrDBNull(f.FileVerLsHi),
                            ObjectOrDBNull(f.ProductVerMsLo),
                            ObjectOrDBNull(f.ProductVerMsHi),
                            ObjectOrDBNull(f.ProductVerLsLo),
                            ObjectOrDBNull(f.ProductVerLsHi),
                            ObjectOrDBNull(f.LanguageLcid),
                            ObjectOrDBNull(f.Codepage),
                            ObjectOrDBNull(f.Comments),
                            ObjectOrDBNull(f.CompanyName),
                            ObjectOrDBNull(f.FileDesc),
                            ObjectOrDBNull(f.FileVersion),
                            ObjectOrDBNull(f.InternalName),
                            ObjectOrDBNull(f.LegalCopyright),
                            ObjectOrDBNull(f.LegalTrademark),
                            ObjectOrDBNull(f.OriginalFilename),
                            ObjectOrDBNull(f.ProductName),
                            ObjectOrDBNull(f.ProductVersion),
                            ObjectOrDBNull(f.PrivateBuild),
                            ObjectOrDBNull(f.SpecialBuild),
                            f.IsKeyRule,
                            ObjectOrDBNull(f.Order),
                            ObjectOrDBNull(f.Flags),
                            f.TimeStamp,
                            f.IsValid == null ? true : f.IsValid,
                            ObjectOrDBNull(f.CertifiedBy),
                            f.ProductUid);
                    }

                    // The bulk copy must reach the same session and transaction that created
                    // #tmpFI.
                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(scope.LegacyConnection, SqlBulkCopyOptions.Default, scope.LegacyTransaction))
                    {
                        bulkCopy.DestinationTableName = "#tmpFI";

                        foreach (DataColumn column in table.Columns)
                        {
                            bulkCopy.ColumnMappings.Add(column.ColumnName, column.ColumnName);
                        }

                        await bulkCopy.WriteToServerAsync(table, token);

                        // Resolves product UIDs to internal ids under the same certification;
                        // unmatched UIDs become NULL.
                        await scope.Connection.ExecuteAsync(new CommandDefinition(
                            @"update swl 
set lintProductId = p.intProductId
from #tmpFI swl
    left join tblProduct p on p.intProductUID = swl.lintProductId and p.txtCertifiedBy" + SqlCondNull(certifiedBy),
                            new { certifiedBy }, transaction: scope.Transaction, cancellationToken: token));

                        // File images without a resolved product are dropped before the insert, so
                        // any stored copy is invalidated later.
                        await scope.Connection.ExecuteAsync(new CommandDefinition(
                            @"delete from #tmpFI where lintProductId is null",
                            transaction: scope.Transaction, cancellationToken: token));

                        // This is a positional insert, as for registry images, so the select list
                        // must follow the column order of tblFileImage. The ORDER BY makes rows go
                        // in by ascending UID.
                        await scope.Connection.ExecuteAsync(new CommandDefinition(@"insert tblFileImage 
select swl.intFileImageUID, swl.txtName, swl.txtExt, swl.intSize, swl.intFileVersionMSLo, swl.intFileVersionMSHi, swl.intFileVersionLSLo, 
    swl.intFileVersionLSHi, swl.intProductVersionMSLo, swl.intProductVersionMSHi, swl.intProductVersionLSLo, swl.intProductVersionLSHi, 
    swl.intLanguage, swl.intCodePage, swl.txtComments, swl.txtCompanyName, swl.txtFileDescription, swl.txtFileVersion, swl.txtInternalName, 
    swl.txtLegalCopyright, swl.txtLegalTrademarks, swl.txtOriginalFilename, swl.txtProductName, swl.txtProductVersion, swl.txtPrivateBuild,
    swl.txtSpecialBuild, swl.bolProductKey, swl.intOrder, swl.intFlags, swl.dteTimeStamp, swl.bolValid, @certifiedBy, swl.lintProductId
from #tmpFI swl
    left join tblFileImage fi on fi.intFileImageUID = swl.intFileImageUID and fi.txtCertifiedBy" + SqlCondNull(certifiedBy) + @"
where fi.intFileImageId is null
order by swl.intFileImageUID",
                            new { certifiedBy }, scope.Transaction, commandTimeout: 300, cancellationToken: token));

                        // Update step: every mapped column, including the product link, is
                        // overwritten when the timestamp differs.
                        await scope.Connection.ExecuteAsync(new CommandDefinition(@"update fi
set fi.txtName = swl.txtName,
    fi.txtExt = swl.txtExt,
    fi.intSize = swl.intSize,
    fi.intFileVersionMSLo = swl.intFileVersionMSLo,
    fi.intFileVersionMSHi = swl.intFileVersionMSHi,
    fi.intFileVersionLSLo = swl.intFileVersionLSLo,
    fi.intFileVersionLSHi = swl.intFileVersionLSHi,
    fi.intProductVersionMSLo = swl.intProductVersionMSLo,
    fi.intProductVersionMSHi = swl.intProductVersionMSHi,
    fi.intProductVersionLSLo = swl.intProductVersionLSLo,
    fi.intProductVersionLSHi = swl.intProductVersionLSHi,
    fi.intLanguage = swl.intLanguage,
    fi.intCodePage = swl.intCodePage,
    fi.txtComments = swl.txtComments,
    fi.txtCompanyName = swl.txtCompanyName,
    fi.txtFileDescription = swl.txtFileDescription,
    fi.txtFileVersion = swl.txtFileVersion,
    fi.txtInternalName = swl.txtInternalName,
    fi.txtLegalCopyright = swl.txtLegalCopyright,
    fi.txtLegalTrademarks = swl.txtLegalTrademarks,
    fi.txtOriginalFilename = swl.txtOriginalFilename,
    fi.txtProductName = swl.txtProductName,
    fi.txtProductVersion = swl.txtProductVersion,
    fi.txtPrivateBuild = swl.txtPrivateBuild,
    fi.txtSpecialBuild = swl.txtSpecialBuild,
    fi.bolProductKey = swl.bolProductKey,
    fi.intOrder = swl.intOrder,
    fi.intFlags = swl.intFlags,
    fi.dteTimeStamp = swl.dteTimeStamp,
    fi.bolValid = swl.bolValid,
    fi.lintProductId = swl.lintProductId
from #tmpFI swl
    join tblFileImage fi on fi.intFileImageUID = swl.intFileImageUID and fi.txtCertifiedBy " + SqlCondNull(certifiedBy) + @" 
where fi.dteTimeStamp != swl.dteTimeStamp",
                            new { certifiedBy }, transaction: scope.Transaction, commandTimeout: 300, cancellationToken: token));

                        // Stored file images of this certification missing from the staged batch
                        // get bolValid = 0; an empty list invalidates them all.
                        await scope.Connection.ExecuteAsync(new CommandDefinition(
                            @"update fi
set fi.bolValid = 0
from tblFileImage fi
    left join #tmpFI swl on swl.intFileImageUID = fi.intFileImageUID
where fi.txtCertifiedBy" + SqlCondNull(certifiedBy) + @"
    and swl.intFileImageUID is null",
                            new { certifiedBy }, transaction: scope.Transaction, commandTimeout: 300, cancellationToken: token));

                        // Commit after all steps succeed.
                        scope.CommitTransaction();
                    }
                }
            }

            return true;
        }
        catch (OperationCanceledException)
        {
            // A cancelled run returns false without committing.
            return false;
        }
    }

    /// <summary>
    /// Refreshes the table LicProductCoverage asynchronously.
    /// </summary>
    /// <param name="token">The <see cref="CancellationToken" />.</param>
    /// <returns><c>true</c> when the operation succeeds, <c>false</c> on cancellation.</returns>
    public async Task<bool> RefreshLicProductCoverageAsync(CancellationToken token)
    {
        Log.Trace("");

        // Cancellation is checked once, before the call; the token is also handed to the command.
        if (token.IsCancellationRequested)
        {
            return false;
        }

        using (IConnectionScope scope = dbContext.GetScope())
        {
            // The stored procedure does all the work; this method adds only the cancellation check
            // and the call.
            await scope.Connection.ExecuteAsync(new CommandDefinition(
                "exec spRefreshLicProductCoverage",
                transaction: scope.Transaction, cancellationToken: token));
        }

        // true is returned once the procedure completes without throwing.
        return true;
    }

    /// <summary>
    /// Refreshes the table LicTrial asynchronously.
    /// </summary>
    /// <param name="token">The <see cref="CancellationToken" />.</param>
    /// <returns><c>true</c> when the operation succeeds, <c>false</c> on cancellation.</returns>
    public async Task<bool> RefreshLicTrialAsync(CancellationToken token)
    {
        Log.Trace("");

        // Only a token that is already cancelled gives false; after this point the token is just
        // passed to the command.
        if (token.IsCancellationRequested)
        {
            return false;
        }

        using (IConnectionScope scope = dbContext.GetScope())
        {
            // Deletes each tblInstTrial row whose node and product pair no longer appears in
            // vSwInst; rows with a matching pair stay. Example: a trial row for node 4 and product
            // 9 is removed once vSwInst has no row with both values.
            await scope.Connection.ExecuteAsync(new CommandDefinition(
                @"DELETE FROM tblInstTrial
WHERE NOT(EXISTS(
	SELECT 1 FROM vSwInst AS IH
	WHERE IH.lintProductId=tblInstTrial.lintProductId
		AND IH.lintComputerNodeId=tblInstTrial.lintComputerNodeId
	))",
                transaction: scope.Transaction, cancellationToken: token));
        }

        // true means the delete finished, even if it removed no rows.
        return true;
    }

    /// <summary>
    /// Updates statistics for SW library tables asynchronously.
    /// </summary>
    /// <param name="token">The <see cref="CancellationToken" />.</param>
    /// <returns><c>true</c> when the operation succeeds, <c>false</c> on cancellation.</returns>
    public async Task<bool> UpdateStatisticsForSwLibTablesAsync(CancellationToken token)
    {
        Log.Trace("");

        // Early exit if already cancelled; the statistics commands are not started.
        if (token.IsCancellationRequested)
        {
            return false;
        }

        using (IConnectionScope scope = dbContext.GetScope())
        {
            // Runs UPDATE STATISTICS on the five library tables that the Update methods rewrite,
            // one after another in a single batch.
            await scope.Connection.ExecuteAsync(new CommandDefinition(
                @"update statistics tblCompany
update statistics tblProduct
update statistics tblProductPack
update statistics tblFileImage
update statistics tblRegImage",
                transaction: scope.Transaction, cancellationToken: token));
        }

        // true once all five statements have completed.
        return true;
    }

    /// <summary>
    /// Plans all SW detection evaluation asynchronously.
    /// </summary>
    /// <param name="token">The <see cref="CancellationToken" />.</param>
    /// <returns><c>true</c> when the operation succeeds, <c>false</c> on cancellation.</returns>
    public async Task<bool> PlanAllSwDetectionEvaluationAsync(CancellationToken token)
    {
        Log.Trace("");

        // Early exit if already cancelled, before any scope is opened.
        if (token.IsCancellationRequested)
        {
            return false;
        }

        // A detection qualifies when it is the highest intDetectId among imported detections for
        // its node and kind, has kind 2, a status other than 4, a dteCreated value and no action
        // yet, and its node is an active computer with no parent node of class 42. Example: a node
        // with imported detections 100 and 105 and an unimported 110 qualifies through 105 only.
        using (IConnectionScope scope = dbContext.GetScope())
        {
            try
            {
                // Both inserts share one transaction, so committed data never has a log row
                // without its action row or the other way round.
                scope.BeginTransaction();

                // The first insert writes one tblLog entry per qualifying detection, using the
                // string with id 106 and the system person; the second adds a tblDetectAction row
                // of kind 1 with ManualRq 0. The log insert must run first: both select only
                // detections with no tblDetectAction row, so once the actions exist the log query
                // would find nothing.
                await scope.Connection.ExecuteAsync(new CommandDefinition(@"
insert into tblLog (lintNodeId,lintDetectId,dteLog,lintLogKindId,txtLog,liLogPersonId,DetectKindId)
select
	d.lintComputerNodeId,
	d.intDetectId,
	getutcdate(),
	1,
	s.mString,
	ps.iPersonId,
    2
from tblDetect d
	join vNodeClass n on n.intNodeId=d.lintComputerNodeId
    join tString s on s.iStringId=106
    join tPerson ps on ps.bPersonSystem=1
	INNER JOIN (
		SELECT MAX(intDetectId) AS intDetectLastId
		FROM tblDetect
		WHERE dteImported IS NOT NULL
		GROUP BY lintComputerNodeId,lintDetectKindId
	) AS DL ON d.intDetectId=DL.intDetectLastId
	left join (
		select np.lintNodeId
		from tblNodeParent np
			join tblNode n on n.intNodeId=np.lintParentNodeId and n.lintClassId=42 /* sklad */
		group by np.lintNodeId
	) wh on wh.lintNodeId=n.intNodeId
	left join tblDetectAction da on da.lintDetectId=d.intDetectId
where d.lintDetectKindId=2 /*detkSw*/
	and d.lintDetectStatusId!=4 /*Error*/
	and da.intDetectActionId is null
	and n.IsActive = 1
	and wh.lintNodeId is null
	and d.dteCreated is not null
	and n.bComputer = 1

INSERT INTO tblDetectAction (lintDetectId,lintDetectActionKindId,ManualRq)
SELECT 
	D.intDetectId,
	1, /*detakSwReevaluate*/
	0
FROM tblDetect AS D
	INNER JOIN (
		SELECT MAX(intDetectId) AS intDetectLastId
		FROM tblDetect
		WHERE dteImported IS NOT NULL
		GROUP BY lintComputerNodeId,lintDetectKindId
	) AS DL ON D.intDetectId=DL.intDetectLastId
	LEFT JOIN tblDetectAction AS DA	ON DA.lintDetectId=D.intDetectId
	INNER JOIN vNodeClass AS N ON N.intNodeId=D.lintComputerNodeId
	left join (
		select np.lintNodeId
		from tblNodeParent np
			join tblNode n on n.intNodeId=np.lintParentNodeId and n.lintClassId=42 /* sklad */
		group by np.lintNodeId
	) wh on wh.lintNodeId=N.intNodeId
	WHERE
	D.lintDetectKindId=2 /*detkSw*/
	AND D.lintDetectStatusId!=4 /*Error*/
	AND	DA.intDetectActionId IS NULL
	AND N.IsActive = 1
	AND wh.lintNodeId is null
	AND D.dteCreated is not null
	AND N.bComputer = 1",
                    transaction: scope.Transaction, cancellationToken: token));

                // Cancellation is only observed after both inserts; a set token rolls both back
                // and reports false.
                if (token.IsCancellationRequested)
                {
                    scope.RollbackTransaction();
                    return false;
                }

                // Commit makes the log entries and the planned actions visible together.
                scope.CommitTransaction();
            }
            catch (SqlException)
            {
                // Roll back before passing the SQL error on.
                scope.RollbackTransaction();
                throw;
            }
        }

        // true means the transaction committed, even when no detection qualified.
        return true;
    }

    /// <summary>
    /// Gets the companies.
    /// </summary>
    public IEnumerable<SwLibCompany> GetCompanies()
    {
        Log.Trace("");

        using (IConnectionScope scope = dbContext.GetScope())
        {
            // Returns valid companies certified "__ALC__" that are the producer of at least one
            // product, where the product check spans all certifications. buffered: true reads
            // every row into a list while the scope is still open, so the caller does not read
            // from the connection after the using block ends.
            return scope.Connection.Query<SwLibCompany>(@"
select
    [intCompanyUID]   [UID]
    ,[intFlags]       [Flags]
    ,[dteTimeStamp]   [TimeStamp]
    ,[bolValid]       [IsValid]
    ,[txtCertifiedBy] [CertifiedBy]
    ,[txtName]        [Name]
    ,[txtAddress1]    [Address1]
    ,[txtAddress2]    [Address2]
    ,[txtCity]        [City]
    ,[txtZIP]         [Zip]
    ,[txtState]       [State]
    ,[txtWeb]         [Web]
    ,[txtPhone]       [Phone]
    ,[bolProducer]    [IsProducer]
    ,[bolReseller]    [IsReseller]
    ,[bolPrint]       [IsPrint]
    ,[txtDescription] [Description]
    ,[VendorCpe]      [VendorCpe]
from tblCompany
where txtCertifiedBy = @alcCert
    and intCompanyId in
    (
        select lintProducerCompanyId from tblProduct
    )
    and bolValid=1
order by intCompanyUID", new { alcCert = "__ALC__" }, buffered: true);
        }
    }

    /// <summary>
    /// Gets the products.
    /// </summary>
    public IEnumerable<SwLibProduct> GetProducts()
    {
        Log.Trace("");

        using (IConnectionScope scope = dbContext.GetScope())
        {
            // Returns "__ALC__" products that are valid, or invalid with a non-null intFlags;
            // SubstituteProductsAsync treats intFlags on marked products as the replacement's UID.
            // The left join turns the internal producer id back into a company UID, which is null
            // when no company row matches. Example: bolValid 0 with intFlags 500 is returned,
            // bolValid 0 with NULL intFlags is not.
            return scope.Connection.Query<SwLibProduct>(@"
select
    [p].[intProductUID]          [UID]
    ,[p].[intFlags]              [Flags]
    ,[p].[dteTimeStamp]          [TimeStamp]
    ,[p].[bolValid]              [IsValid]
    ,[p].[txtCertifiedBy]        [CertifiedBy]
    ,[p].[txtName]               [Name]
    ,[p].[txtVersion]            [Version]
    ,[p].[txtEdition]            [Edition]
    ,[p].[txtPlatform]           [Platform]
    ,[p].[lintLangId]            [LangId]
    ,[p].[lintProductTypeId]     [TypeId]
    ,[p].[lintProductCategoryId] [CategoryId]
    ,[p].[txtDescription]        [Description]
    ,[p].[SamTypeId]             [SamTypeId]
    ,[p].[ProductCpe]            [ProductCpe]
    ,[c].[intCompanyUID]         [ProducerCompanyUid]
from tblProduct p
    left join tblCompany c on c.intCompanyId = p.lintProducerCompanyId
where p.txtCertifiedBy = @alcCert
    and (p.bolValid=1 or (p.bolValid=0 and p.intFlags is not null))
order by p.intProductUID", new { alcCert = "__ALC__" }, buffered: true);
        }
    }

    /// <summary>
    /// Gets the product packs.
    /// </summary>
    public IEnumerable<SwLibProductPack> GetProductPacks()
    {
        Log.Trace("");

        using (IConnectionScope scope = dbContext.GetScope())
        {
            // Only valid "__ALC__" pack rows are returned; the two left joins turn the stored
            // internal product ids back into UIDs, giving null when a referenced product row is
            // missing.
            return scope.Connection.Query<SwLibProductPack>(@"
select
    [pp].[lintProductPackId] [UID]
    ,[pp].[intFlags]         [Flags]
    ,[pp].[dteTimeStamp]     [TimeStamp]
    ,[pp].[bolValid]         [IsValid]
    ,[pp].[txtCertifiedBy]   [CertifiedBy]
    ,[p1].[intProductUID]    [ProductPackUid]
    ,[p2].[intProductUID]    [ProductUid]
from tblProductPack pp
    left join tblProduct p1 on p1.intProductId = pp.lintProductPackId
    left join tblProduct p2 on p2.intProductId = pp.lintProductId
where pp.txtCertifiedBy = @alcCert
    and pp.bolValid=1  --vynechat zaznamy bolValid=0, ktere nelze kvuli chybe nacist do AM 10.2 a starsich
order by pp.lintProductPackId,
    pp.lintProductId", new { alcCert = "__ALC__" }, buffered: true);
        }
    }

    /// <summary>
    /// Gets the registry images.
    /// </summary>
    public IEnumerable<SwLibRegImage> GetRegImages()
    {
        Log.Trace("");

        using (IConnectionScope scope = dbContext.GetScope())
        {
            // The inner join to tblProduct leaves out registry images whose product row is
            // missing; only valid "__ALC__" rows are returned, ordered by UID.
            return scope.Connection.Query<SwLibRegImage>(@"
select 
    [r].[intRegImageUID]     [UID]
    ,[r].[intFlags]          [Flags]
    ,[r].[dteTimeStamp]      [TimeStamp]
    ,[r].[bolValid]          [IsValid]
    ,[r].[txtCertifiedBy]    [CertifiedBy]
    ,[r].[txtDisplayName]    [DisplayName]
    ,[r].[txtDisplayVersion] [DisplayVersion]
    ,[r].[intVersionMajorLo] [VersionMajorLo]
    ,[r].[intVersionMinorLo] [VersionMinorLo]
    ,[r].[intVersionMajorHi] [VersionMajorHi]
    ,[r].[intVersionMinorHi] [VersionMinorHi]
    ,[r].[intLanguage]       [LanguageLcid]
    ,[r].[txtPublisher]      [Publisher]
    ,[r].[txtComments]       [Comments]
    ,[r].[txtPath]           [Path]
    ,[r].[bolProductKey]     [IsKeyRule]
    ,[r].[intOrder]          [Order]
    ,[p].[intProductUID]     [ProductUid]
from tblRegImage r
    join tblProduct p on p.intProductId = r.lintProductId
where r.txtCertifiedBy = @alcCert
    and r.bolValid=1
order by r.intRegImageUID", new { alcCert = "__ALC__" }, buffered: true);
        }
    }

    /// <summary>
    /// Gets the file images.
    /// </summary>
    /// <param name="onlyKey">if set to <c>true</c> [only key].</param>
    public IEnumerable<SwLibFileImage> GetFileImages(bool onlyKey = false)
    {
        Log.Trace("{OnlyKey}", onlyKey);

        using (IConnectionScope scope = dbContext.GetScope())
        {
            // onlyKey appends a filter on bolproductKey; the left join keeps file images whose
            // product row is missing, with a null ProductUid.
            return scope.Connection.Query<SwLibFileImage>(@"
select
    [f].[intFileImageUID]        [UID]
    ,[f].[intFlags]              [Flags]
    ,[f].[dteTimeStamp]          [TimeStamp]
    ,[f].[bolValid]              [IsValid]
    ,[f].[txtCertifiedBy]        [CertifiedBy]
    ,[f].[txtName]               [Name]
    ,[f].[txtExt]                [Ext]
    ,[f].[intSize]               [Size]
    ,[f].[intFileVersionMsLo]    [FileVerMsLo]
    ,[f].[intFileVersionMsHi]    [FileVerMsHi]
    ,[f].[intFileVersionLsLo]    [FileVerLsLo]
    ,[f].[intFileVersionLsHi]    [FileVerLsHi]
    ,[f].[intProductVersionMsLo] [ProductVerMsLo]
    ,[f].[intProductVersionMsHi] [ProductVerMsHi]
    ,[f].[intProductVersionLsLo] [ProductVerLsLo]
    ,[f].[intProductVersionLsHi] [ProductVerLsHi]
    ,[f].[intLanguage]           [LanguageLcid]
    ,[f].[intCodePage]           [Codepage]
    ,[f].[txtComments]           [Comments]
    ,[f].[txtCompanyName]        [CompanyName]
    ,[f].[txtFileDescription]    [FileDesc]
    ,[f].[txtFileVersion]        [FileVersion]
    ,[f].[txtInternalName]       [InternalName]
    ,[f].[txtLegalCopyright]     [LegalCopyright]
    ,[f].[txtLegalTrademarks]    [LegalTrademark]
    ,[f].[txtOriginalFilename]   [OriginalFilename]
    ,[f].[txtProductName]        [ProductName]
    ,[f].[txtProductVersion]     [ProductVersion]
    ,[f].[txtPrivateBuild]       [PrivateBuild]
    ,[f].[txtSpecialBuild]       [SpecialBuild]
    ,[f].[bolProductKey]         [IsKeyRule]
    ,[f].[intOrder]              [Order]
    ,[p].[intProductUID]         [ProductUid]
from tblFileImage f
    left join tblProduct p on p.intProductId = f.lintProductId
where f.txtCertifiedBy = @alcCert
    and f.bolValid=1
    " + (onlyKey ? "and f.bolproductKey=1" : "") + @"
order by f.intFileImageUID", new { alcCert = "__ALC__" }, buffered: true);
        }
    }

    /// <summary>
    /// Gets the database SW library date.
    /// </summary>
    public DateTime? GetDatabaseSwLibDate()
    {
        Log.Trace("");

        using (IConnectionScope scope = dbContext.GetScope())
        {
            // Returns null when tblVersion is empty or dteSwLib is NULL; with several rows only
            // the first one returned counts.
            return scope.Connection.ExecuteScalar<DateTime?>("select dteSwLib from tblVersion", transaction: scope.Transaction);
        }
    }

    /// <summary>
    /// Inserts the unknown request for SW library.
    /// </summary>
    /// <param name="swLibAddUnknown">The SW library add unknown request.</param>
    public void InsertSwLibAddUnknownRequest(tSwLibAddUnknown swLibAddUnknown)
    {
        Log.Trace("");

        using (IConnectionScope scope = dbContext.GetScope())
        {
            // Dapper.Contrib builds the INSERT from the tSwLibAddUnknown entity mapping and runs
            // it in the scope's transaction.
            scope.Connection.Insert(swLibAddUnknown, scope.Transaction);
        }
    }

    /// <summary>
    /// Gets the SW library send contact email.
    /// </summary>
    public string? GetSwLibSendContactEmail()
    {
        Log.Trace("");

        using (IConnectionScope scope = dbContext.GetScope())
        {
            // Returns null when the settings table has no row or the column is NULL.
            return scope.Connection.ExecuteScalar<string>("select SwLibSendContactEmail from MimerexServiceSettings", transaction: scope.Transaction);
        }
    }

    /// <summary>
    /// Gets the autosend request count asynchronously.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    public async Task<int> GetAutosendRequestCount(CancellationToken cancellationToken)
    {
        Log.Trace("");

        using (IConnectionScope scope = dbContext.GetScope())
        {
            // Counts requests created by the system person that are not marked as scan issues and
            // have no product linked yet.
            return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(
                @"select count(*) cnt from tSwLibAddUnknown
            where liCreatedPersonId=(select top 1 iPersonId from tPerson where bPersonSystem=1)
                and IsSwScanIssue=0
                and liProductId is null",
                transaction: scope.Transaction,
                cancellationToken: cancellationToken));
        }
    }

    /// <summary>
    /// Gets the unknown registers for registry image (by kind of detect registry).
    /// </summary>
    /// <param name="productNames">The product names.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    public async Task<IEnumerable<tblRegUninstall>> GetUnknownRegisters(IEnumerable<string>? productNames, CancellationToken cancellationToken)
    {
        Log.Trace("");

        // Only the extra IN clause depends on productNames: with null or an empty sequence no name
        // filter is added, and every matching uninstall entry is returned.
        using (IConnectionScope scope = dbContext.GetScope())
        {
            // Picks distinct uninstall entries from the last kind-2 detection of active nodes that
            // have no registry image and a non-empty display name. Dapper expands the array bound
            // to @productNames into one parameter per element. The compared key is the display
            // name plus a space and the version when one exists: "Tool" with "2.1" gives "Tool
            // 2.1", and with a NULL version just "Tool".
            return await scope.Connection.QueryAsync<tblRegUninstall>(
            new CommandDefinition(@"select distinct 
	            ru.lintRootRegKeyId,
	            ru.txtDisplayName,
	            ru.txtDisplayVersion,
	            ru.intVersion,
	            ru.intLanguage,
	            ru.txtPublisher,
	            ru.txtComments,
	            ru.txtContact,
	            ru.txtHelpLink,
	            ru.txtHelpTelephone,
	            ru.txtSize,
	            ru.txtURLInfoAbout,
	            ru.txtURLUpdateInfo,
	            ru.intVersionMajor,
	            ru.intVersionMinor,
	            ru.txtPath
            from vNodeClass nc 
	            join vComputerDetectLast cdl on cdl.lintComputerNodeId=nc.intNodeId
	            join DetRegUninstall dru on dru.DetectId=cdl.lintDetectId
	            join tblRegUninstall ru on ru.intRegUninstallId=dru.RegUninstallId
            where nc.IsActive = 1
	            and ru.lintRegImageId is null 
	            and ISNULL(ru.txtDisplayName,'') != ''
                and cdl.lintDetectKindId=2
            " + (productNames != null && productNames.Any() ? "and (ru.txtDisplayName+case when ru.txtDisplayVersion is null then '' else ' '+ru.txtDisplayVersion end) in @productNames" : string.Empty),
            new { productNames = productNames?.ToArray() },
            transaction: scope.Transaction,
            cancellationToken: cancellationToken));
        }
    }

    /// <summary>
    /// Gets all registers for an object by its ID asynchronously.
    /// </summary>
    /// <param name="objectId">The object identifier.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>Collection of <see cref="SwRegistryRow"/> objects.</returns>
    public async Task<IEnumerable<SwRegistryRow>> GetAllRegistersByObjectIdAsync(int objectId, CancellationToken cancellationToken)
    {
        Log.Trace("{ObjectId}", objectId);

        using (IConnectionScope scope = dbContext.GetScope())
        {
            // Both joins to the uninstall tables are left joins, so a scanned node with no
            // uninstall entries yields one row with null registry fields, while an inactive,
            // missing or unscanned node yields no rows.
            const string sql = @"
            select
                ru.lintRootRegKeyId      as RootRegKeyId,
                ru.txtPath               as RegistryPath,
                ru.txtDisplayName        as DisplayName,

                dru.InstallDate          as InstallDate,
                dru.InstallLocation      as InstallLocation,
                dru.InstallSource        as InstallSource,

                ru.txtDisplayVersion     as DisplayVersion,
                dru.ModifyPath           as ModifyPath,
                ru.txtPublisher          as Publisher,
                ru.txtSize               as Size,
                dru.EstimatedSize        as EstimatedSize,

                dru.NoRepair             as NoRepair,
                dru.NoModify             as NoModify,
                dru.NoRemove             as NoRemove,
                dru.Readme               as Readme,

                ru.intSystemComponent    as IsSystemComponent,

                dru.UninstallString      as UninstallCommand,
                dru.ALC_ProductPath      as ProductPath,

                ru.intVersionMajor       as VersionMajor,
                ru.intVersionMinor       as VersionMinor,
                ru.intWindowsInstaller   as IsWindowsInstaller,
                ru.intVersion            as Version,
                ru.intLanguage           as Language,

                ru.txtComments           as Comments,
                ru.txtContact            as Contact,
                ru.txtHelpLink           as HelpLink,
                ru.txtHelpTelephone      as HelpTelephone,
                ru.txtURLInfoAbout       as UrlInfoAbout,
                ru.txtURLUpdateInfo      as UrlUpdateInfo

            from tblNode n
                join vComputerDetectLast cdl on cdl.lintComputerNodeId = n.intNodeId
                left join DetRegUninstall dru on dru.DetectId = cdl.lintDetectId
                left join tblRegUninstall ru on ru.intRegUninstallId = dru.RegUninstallId

            where n.IsActive = 1
                and n.intNodeId = @objectId
                and cdl.lintDetectKindId=2";

            // The node id is passed as a parameter and the query runs in the scope's transaction.
            return await scope.Connection.QueryAsync<SwRegistryRow>(
                new CommandDefinition(sql, new { objectId }, scope.Transaction, cancellationToken: cancellationToken));
        }
    }

    /// <summary>
    /// Gets all files for an object by its ID asynchronously.
    /// </summary>
    /// <param name="objectId">The object identifier.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>Collection of <see cref="SwFileRow"/> objects.</returns>
    public async Task<IEnumerable<SwFileRow>> GetAllFilesByObjectIdAsync(int objectId, CancellationToken cancellationToken)
    {
        Log.Trace("{ObjectId}", objectId);

        using (IConnectionScope scope = dbContext.GetScope())
        {
            // The inner joins keep only files recorded in the node's last kind-2 detection;
            // version and string info come through left joins, so those fields are null when
            // absent.
            const string sql = @"select 
                    df.txtFolderPath as FolderPath,
                    tf.txtName as FileName,
                    tf.txtExt as Extension,
                    tf.intSize as Size,
                    df.intAttribs as Attributes,
                    df.dteCreated as Created,
                    df.dteModified as Modified,
                    df.dteAccessed as Accessed,
                    df.LastRun as LastRun,
                    df.RunCount as RunCount,
                    tfs.txtComments as Comments,
                    tfs.txtCompanyName as CompanyName,
                    tfs.txtFileDescription as FileDescription,
                    tfs.txtFileVersion as FileVersion,
                    tfs.txtInternalName as InternalName,
                    tfs.txtLegalCopyright as LegalCopyright,
                    tfs.txtLegalTrademarks as LegalTrademarks,
                    tfs.txtOriginalFilename as OriginalFilename,
                    tfs.txtPrivateBuild as PrivateBuild,
                    tfs.txtProductName as ProductName,
                    tfs.txtProductVersion as ProductVersion,
                    tfs.txtSpecialBuild as SpecialBuild,
                    tfs.intLanguage as Language,
                    tfv.intFileVersionMS as FileVersionMajor,
                    tfv.intFileVersionLS as FileVersionMinor,
                    tfv.intProductVersionMS as ProductVersionMajor,
                    tfv.intProductVersionLS as ProductVersionMinor

                from tblNode n

                    join vComputerDetectLast cdl on cdl.lintComputerNodeId = n.intNodeId
                    join tblDetFile df on df.lintDetectId = cdl.lintDetectId
                    join tblFile tf on tf.intFileId = df.lintFileId
                    left join tblFileVerInfo tfv on tfv.lintFileId = tf.intFileId
                    left join tblFileStringInfo tfs on tfs.lintFileId = tf.intFileId

                where n.IsActive = 1
                and n.intNodeId = @objectId
                and cdl.lintDetectKindId=2";

            // Returns an empty sequence for an inactive, missing or unscanned node.
            return await scope.Connection.QueryAsync<SwFileRow>(
                new CommandDefinition(sql, new { objectId }, scope.Transaction, cancellationToken: cancellationToken));
        }
    }

    /// <summary>
    /// Gets registry values for an object by its ID asynchronously.
    /// </summary>
    /// <param name="objectId">The object identifier.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>Collection of <see cref="SwRegistryValue"/> objects.</returns>
    public async Task<IEnumerable<SwRegistryValue>> GetRegistryValuesByObjectIdAsync(int objectId, CancellationToken cancellationToken)
    {
        Log.Trace("{ObjectId}", objectId);

        using (IConnectionScope scope = dbContext.GetScope())
        {
            // Unlike the register and file queries, this one does not filter on IsActive; it
            // returns every registry value of the node's last kind-2 detection.
            const string sql = @"select 
                rv.lintRootRegKeyId as RegKeyId,
	            rv.txtPath as RegPath,
	            rv.txtName as RegKey,
	            rv.txtValue as RegValue

            from tblNode n
            join vComputerDetectLast cdl on cdl.lintComputerNodeId = n.intNodeId
            join tblRegValue rv on rv.lintDetectId = cdl.lintDetectId
            where n.intNodeId = @objectId
            and cdl.lintDetectKindId=2";

            // An empty sequence means no such detection or no registry values in it.
            return await scope.Connection.QueryAsync<SwRegistryValue>(
                new CommandDefinition(sql, new { objectId }, scope.Transaction, cancellationToken: cancellationToken));
        }
    }

    /// <summary>
    /// Gets OS version information for an object by its ID asynchronously.
    /// </summary>
    /// <param name="objectId">The object identifier.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The <see cref="SwOsVersionInfoRow"/> or null if not found.</returns>
    public async Task<SwOsVersionInfoRow?> GetOsVersionInfoByObjectIdAsync(int objectId, CancellationToken cancellationToken)
    {
        Log.Trace("{ObjectId}", objectId);

        using (IConnectionScope scope = dbContext.GetScope())
        {
            // Reads the OS version row attached to the node's last kind-2 detection.
            const string sql = @"select 
            ovi.intMajorVersion as MajorVersion, 
            ovi.intMinorVersion as MinorVersion, 
            ovi.intBuildNumber as BuildNumber, 
            ovi.intPlatformId as PlatformId, 
            ovi.txtCSDVersion as CSDVersion, 
            ovi.intServicePackMajor as ServicePackMajor, 
            ovi.intServicePackMinor as ServicePackMinor, 
            ovi.intSuiteMask as SuiteMask, 
            ovi.intProductType as ProductType
        from tblNode n
        join vComputerDetectLast cdl on cdl.lintComputerNodeId = n.intNodeId
        join tblOsVersionInfo ovi on ovi.lintDetectId = cdl.lintDetectId
        where n.intNodeId = @objectId
        and cdl.lintDetectKindId=2";

            // QueryFirstOrDefaultAsync gives null when no row matches, which is the documented
            // null return.
            return await scope.Connection.QueryFirstOrDefaultAsync<SwOsVersionInfoRow>(
                new CommandDefinition(sql, new { objectId }, scope.Transaction, cancellationToken: cancellationToken));
        }
    }

    /// <summary>
    /// Gets a value indicating whether software scan record exists for the specified object.
    /// </summary>
    /// <param name="objectId">The object identifier.</param>
    /// <returns><c>true</c> if software scan record exists; otherwise, <c>false</c>.</returns>
    public bool HasScan(int objectId)
    {
        Log.Trace("{ObjectId}", objectId);

        // The CASE always produces exactly one row, and the CAST to bit lets Dapper map it to
        // bool. The check ignores IsActive, so an inactive node with a kind-2 detection still
        // counts as scanned.
        const string sql = @"
SELECT CAST(
    CASE WHEN EXISTS (
        SELECT 1
        FROM vComputerDetectLast cdl
        WHERE cdl.lintComputerNodeId = @objectId
        and cdl.lintDetectKindId=2
    ) THEN 1 ELSE 0 END
AS bit);";


        using (IConnectionScope scope = dbContext.GetScope())
        {
            // QuerySingle fits because the query always returns exactly one row.
            return scope.Connection.QuerySingle<bool>(new CommandDefinition(
                                    sql,
                                    new { objectId = objectId },
                                    scope.Transaction));
        }
    }
}
