/*
 * Records product installations on objects in tblInstHist and special installations in
 * tblInstTrial. A history row counts as active while both dteUninstallDetected and dteUninstalled
 * are null. Uninstall stamps the time and person instead of deleting the row. All timestamps come
 * from the database server's GETUTCDATE, so they are in UTC and independent of the application
 * host's clock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Dapper.Contrib.Extensions;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.Context.DB;

namespace Mimerex.API.AM.Repository;

internal class InstallationRepository : RepositoryBase, IInstallationRepository
{
	public InstallationRepository(IDbContext dbContext)
		: base(dbContext)
	{
	}

	/// <summary>
	/// Always inserts a new history row, without checking whether an active row for the same
	/// product and object already exists.
	/// </summary>
	public void Create(int productId, int objectId, string note, int personId)
	{
		Log.Trace("{ProductId} {ObjectId} {Note} {PersonId}", productId, objectId, note, personId);
		string sql =
			@"insert into tblInstHist 
                                (lintComputerNodeId, lintProductId, dteInstalled, txtMemo, liInstalledPersonId)
                            values
                                (@objectId, @productId, GETUTCDATE(), @note, @personId)";
		using var scope = dbContext.GetScope();
		scope.Connection.Execute(sql, new { objectId, productId, note, personId }, scope.Transaction);
	}

	/// <summary>
	/// Returns null when no active row exists. If several active rows match, QueryFirstOrDefault
	/// returns just one of them, with no order applied.
	/// </summary>
	public tblInstHist GetProductInstallation(int productId, int objectId)
	{
		Log.Trace("{ProductId} {ObjectId}", productId, objectId);
		var sql =
			@"select * from tblInstHist
                            where lintComputerNodeId = @objectId
                            and lintProductId = @productId
                            and dteUninstallDetected is null
                            and dteUninstalled is null";
		using var scope = dbContext.GetScope();
		var res = scope.Connection.QueryFirstOrDefault<tblInstHist>(sql, new { productId, objectId }, scope.Transaction);
		return res;
	}

	public void Uninstall(IEnumerable<int> installationIds, int personId)
	{
		Log.Trace("{InstallationIdsCount} {PersonId}", installationIds?.Count() ?? 0, personId);
		string sql =
			@"update tblInstHist 
                                set
                                    liUninstalledPersonId = @personId,
                                    dteUninstalled = GETUTCDATE()
                                where 
                                    intInstHistId in @installationIds and dteUninstalled is null";
		using var scope = dbContext.GetScope();
		scope.Connection.Execute(sql, new { installationIds, personId }, scope.Transaction);
	}

	/// <summary>
	/// Restamps the installing person and sets the installed time to now, whether or not the row is
	/// already uninstalled.
	/// </summary>
	public void Update(int installationId, int personId)
	{
		Log.Trace("{InstallationId} {PersonId}", installationId, personId);
		string sql =
			@"update tblInstHist 
                                set
                                    liInstalledPersonId = @personId,
                                    dteInstalled = GETUTCDATE()
                                where 
                                    intInstHistId = @installationId";
		using var scope = dbContext.GetScope();
		scope.Connection.Execute(sql, new { installationId, personId }, scope.Transaction);
	}

	/// <summary>
	/// Inserts via Dapper.Contrib, which maps tblInstTrial to its table.
	/// </summary>
	public void SpecialInstallation(tblInstTrial specialInstallation)
	{
		Log.Trace("");
		using var scope = dbContext.GetScope();
		scope.Connection.Insert(specialInstallation, scope.Transaction);
	}

	/// <summary>
	/// Updates every trial row for the product and object pair; if no row exists, nothing is
	/// created.
	/// </summary>
	public void UpdateSpecialInstallation(int productId, int objectId, string note, DateTime? validUntil)
	{
		Log.Trace("{ProductId} {ObjectId} {Note} {ValidUntil}", productId, objectId, note, validUntil);
		string sql =
			@"update tblInstTrial set ValidUntil = @validUntil, txtDesc = @note where lintProductId = @productId and lintComputerNodeId = @objectId";
		using var scope = dbContext.GetScope();
		scope.Connection.Execute(sql, new { productId, objectId, note, validUntil }, scope.Transaction);
	}

	public void RemoveSpecialInstallation(int productId, int objectId)
	{
		Log.Trace("{ProductId} {ObjectId}", productId, objectId);
		string sql =
			@"delete from tblInstTrial where lintProductId = @productId and lintComputerNodeId = @objectId";
		using var scope = dbContext.GetScope();
		scope.Connection.Execute(sql, new { productId, objectId }, scope.Transaction);
	}

	/// <summary>
	/// QuerySingleOrDefault returns null when no row exists and throws if more than one trial row
	/// exists for the pair.
	/// </summary>
	public tblInstTrial GetSpecialInstallation(int productId, int objectId)
	{
		Log.Trace("{ProductId} {ObjectId}", productId, objectId);
		string sql = @"select * from tblInstTrial where lintProductId = @productId and lintComputerNodeId = @objectId";
		using var scope = dbContext.GetScope();
		var res = scope.Connection.QuerySingleOrDefault<tblInstTrial>(sql, new { objectId, productId }, scope.Transaction);
		return res;
	}
}
