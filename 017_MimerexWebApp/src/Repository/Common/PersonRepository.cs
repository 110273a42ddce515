/*
 * Reads and updates tPerson rows with Dapper. Some methods take their scope from the injected
 * IDbContext and others from ConnectionScope.Get; each one uses the scope's transaction and
 * disposes the scope on return. A zero id passed for the locale or the delegate is stored as NULL.
 */
using Mimerex.Context.DB;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Dapper;

namespace Mimerex.WebApp.Repository.Common;

public class PersonRepository(IDbContext dbContext) : IPersonRepository
{
    private readonly IDbContext dbContext = dbContext;

    public tPerson? GetById(int personId)
    {
        using var scope = dbContext.GetScope();
        return scope.Connection.QueryFirstOrDefault<tPerson>("select * from tPerson where iPersonId = @personId", new { personId }, scope.Transaction);
    }
    
    public tPerson? GetByNodeId(int nodeId)
    {
        using var scope = ConnectionScope.Get();
        // The filter is on the view's NodeId, so only persons with a matching vAssetUserPerson row
        // are found; the first one found is returned, or null if there is none.
        var sql = @"select * from tPerson P
                    left join vAssetUserPerson AUP on P.iPersonId = AUP.PersonId 
                    where NodeId = @nodeId";
        return scope.Connection.QueryFirstOrDefault<tPerson>(sql, new { nodeId }, scope.Transaction);
    }

    public int GetPersonAssetCount(int userNodeId, int personId)
    {
        using var scope = ConnectionScope.Get();
        // Counts asset nodes drawn from two sets. The first holds children of the user node, minus
        // those whose responsible person is someone else. The second holds active assets the user
        // is responsible for that are not its children. The union removes duplicates before the
        // count.
        var sql = @"SELECT count(*) from (
                                select n.intNodeId
                                FROM tblNode n
                                INNER JOIN vPropertyKind_Asset A ON n.intNodeId = A.intNodeId
                                WHERE exists(select 1 from tblNodeParent np where np.lintParentNodeId=@userNodeId and np.lintNodeId=n.intNodeId)
                                    AND n.intNodeId NOT IN 
                                        (SELECT NodeId FROM NodeCust WHERE PersonResponsibleForAsset IS NOT NULL AND PersonResponsibleForAsset <> @userNodeId)

                                union

                                select n.intNodeId
                                FROM tblNode n
                                INNER JOIN vPropertyKind_Asset A ON n.intNodeId = A.intNodeId
                                WHERE n.IsActive = 1 
                                    AND n.intNodeId IN 
                                        (SELECT NodeId FROM NodeCust WHERE PersonResponsibleForAsset = @userNodeId)
                                    AND n.intNodeId NOT IN (SELECT lintNodeId FROM tblNodeParent WHERE lintParentNodeId = @userNodeId)
                            ) as asset
                            ";
        return scope.Connection.QuerySingleOrDefault<int>(sql, new { userNodeId, personId }, scope.Transaction);
    }
    
    public IEnumerable<tPerson> GetByAzureObjectId(string azureAdObjectId)
    {
        using var scope = ConnectionScope.Get();
        // Removed persons are skipped; several live persons may share one object id, so all of
        // them are returned.
        var sql = "SELECT * FROM tPerson WHERE AzureAdObjectId = @azureAdObjectId AND dPersonRemoved IS NULL";

        return scope.Connection.Query<tPerson>(sql, new {azureAdObjectId}, scope.Transaction);
    }
    
    public void UpdatePreferredLanguage(int? localeId, int personId)
    {
        using var scope = ConnectionScope.Get();
        // Both null and 0 mean no preferred language and are stored as NULL.
        int? newLocaleId = localeId.HasValue && localeId.Value != 0 ? localeId : null;
        
        // QueryFirst throws when no person matches, because the OUTPUT clause then returns no row;
        // the returned row itself is discarded.
        scope.Connection.QueryFirst(
            @"
                    UPDATE tPerson SET iPersonLocaleId = @NewLocaleId 
                    OUTPUT inserted.iPersonId, inserted.sPerson, deleted.iPersonLocaleId AS OldLocale, inserted.iPersonLocaleId AS NewLocale 
                    WHERE iPersonId = @PersonId", new { PersonId = personId, NewLocaleId = newLocaleId }, scope.Transaction);
    }
    
    public IEnumerable<tPerson> GetDefaultSettingsUsers()
    {
        //get administrator (2) and service people (3)
        var behaviors = new List<int>(){ 2, 3 }.AsEnumerable();
        using var scope = ConnectionScope.Get();
        // Dapper expands the list into one parameter per value inside IN.
        return scope.Connection.Query<tPerson>("SELECT * FROM tPerson WHERE PersonBehaviorId in @behaviorIds", new { behaviorIds = behaviors }, scope.Transaction);
    }

    public bool HasUserWithEntra()
    {
        using var scope = ConnectionScope.Get();
        // A person counts only with both a tenant id and an object id set; an object id alone does
        // not.
        return scope.Connection.ExecuteScalar<bool>(@"
        SELECT CASE
            WHEN EXISTS (
                SELECT *
                FROM tPerson
                WHERE AzureAdTenantId IS NOT NULL
                  AND AzureAdObjectId IS NOT NULL
            )
            THEN 1
            ELSE 0
        END", transaction: scope.Transaction);
    }
    
    public async Task UpdateAbsenceModelDelegateAsync(AbsenceModel model, int personId, CancellationToken cancellationToken)
    {
        using var scope = dbContext.GetScope();
        // A delegate of 0 is written as NULL, which clears the delegate.
        await scope.Connection.ExecuteAsync(new CommandDefinition("UPDATE tPerson SET liPersonDelegatePersonId = @delegateId WHERE iPersonId = @personId",
            new { personId, delegateId = model.Delegate == 0 ? null : model.Delegate },scope.Transaction, cancellationToken: cancellationToken));
    }
    
    public async Task SetOutOfOfficeAsync(int personId, DateTime? outOfOfficeSince, DateTime? outOfOfficeUntil, CancellationToken cancellationToken)
    {
        using var scope = dbContext.GetScope();
        // Both dates are written as given, so passing null clears that bound.
        await scope.Connection.ExecuteAsync(new CommandDefinition(@"UPDATE tPerson SET
    OutOfOfficeSince = @outOfOfficeSince,
    OutOfOfficeUntil = @outOfOfficeUntil
WHERE iPersonId = @personId", new { personId, outOfOfficeSince, outOfOfficeUntil },scope.Transaction, cancellationToken: cancellationToken));
    }
}
