/*
 * Reads and writes FeedbackForm rows and prunes stale forms and their stored ProfileValue entries
 * through Dapper. Each method opens a scope from the injected IDbContext and runs its SQL on that
 * scope's connection and transaction. The two delete methods take a list of form Guids to keep; if
 * that list is null or empty they return without touching the database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Model.Database;
using Mimerex.Context.DB;
using Mimerex.Service.Repository.Interfaces;
using Dapper;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Repository;

public class FeedbackFormRepository : RepositoryBase, IFeedbackFormRepository
{
    /// <summary>
    /// Source of the per-call scope whose Connection and Transaction every query here runs on.
    /// </summary>
    private IDbContext dbContext;

    public FeedbackFormRepository(ILogger<FeedbackFormRepository> loggerX, IDbContext dbContext) : base(loggerX)
    {
        this.dbContext = dbContext;
    }

    /// <summary>
    /// Profile value names are built as this prefix, an underscore and a form Guid.
    /// </summary>
    private const string ProfilePrefix = "FeedbackFormState";

    public async Task UpdateOrInsertFormAsync(FeedbackForm form, CancellationToken cancellationToken)
    {
        logger.LogTrace("");
        using var scope = dbContext.GetScope();

        var sql = """
            update FeedbackForm
            set
                FromDate = @FromDate,
                ToDate = @ToDate,
                UrlPattern = @UrlPattern,
                RoleBehaviorIds = @RoleBehaviorIds,
                ShowOnlyToRequester = @ShowOnlyToRequester,
                ShowToAllSolvers = @ShowToAllSolvers,
                RequiredModules = @RequiredModules,
                Title = @Title,
                Description = @Description,
                SubmitButtonText = @SubmitButtonText,
                CancelButtonText = @CancelButtonText,
                FieldsJson = @FieldsJson,
                FromMimerexVersion = @FromMimerexVersion
            where Guid = @Guid;

            if @@ROWCOUNT = 0
            begin
                insert into FeedbackForm (Guid, FromDate, ToDate, UrlPattern, RoleBehaviorIds, ShowOnlyToRequester, ShowToAllSolvers, RequiredModules, Title, Description, SubmitButtonText, CancelButtonText, FieldsJson, FromMimerexVersion)
                values (@Guid, @FromDate, @ToDate, @UrlPattern, @RoleBehaviorIds, @ShowOnlyToRequester, @ShowToAllSolvers, @RequiredModules, @Title, @Description, @SubmitButtonText, @CancelButtonText, @FieldsJson, @FromMimerexVersion)
            end
            """;

        await scope.Connection.ExecuteAsync(new CommandDefinition(sql, form, scope.Transaction, cancellationToken: cancellationToken));
    }

    /// <summary>
    /// Removes forms that have expired (ToDate before the current UTC time) together with any form
    /// whose Guid is not in guidList.
    /// </summary>
    public async Task DeleteOldFormsAsync(IEnumerable<Guid> guidList, CancellationToken cancellationToken)
    {
        logger.LogTrace("");

        // An empty list returns here, so it can never reach the NOT IN clause and remove every
        // form.
        if (guidList == null || !guidList.Any())
        {
            return;
        }

        using var scope = dbContext.GetScope();

        var sql = """
            delete from FeedbackForm
            where ToDate < getutcdate() or Guid not in @guidList
            """;

        // Dapper expands the guidList enumerable into a parameter list for the IN clause.
        await scope.Connection.ExecuteAsync(new CommandDefinition(sql, new { guidList }, scope.Transaction, cancellationToken: cancellationToken));
    }


    /// <summary>
    /// Deletes ProfileValue rows that belong to feedback forms but not to any Guid in guidList.
    /// </summary>
    public async Task DeleteProfileValuesAsync(IEnumerable<Guid> guidList, CancellationToken cancellationToken)
    {
        logger.LogTrace("");

        if (guidList == null || !guidList.Any())
        {
            return;
        }

        // Builds the exact names to keep: a Guid g becomes "FeedbackFormState_" followed by g.
        var guidProfileValues = guidList.Select(g => ProfilePrefix + "_" + g).ToList();

        using var scope = dbContext.GetScope();

        var sql = """
            delete from ProfileValue
            where ValueName like @prefix
                and ValueName not in @guidProfileValues
            """;

        // The LIKE pattern matches every name starting with the prefix and an underscore; rows
        // whose names appear in guidProfileValues are kept.
        await scope.Connection.ExecuteAsync(new CommandDefinition(sql, new { prefix = ProfilePrefix + "_%", guidProfileValues }, scope.Transaction, cancellationToken: cancellationToken));
    }
}
