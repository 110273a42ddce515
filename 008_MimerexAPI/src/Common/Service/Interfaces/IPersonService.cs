/*
 * Manages persons stored as tPerson. It creates persons from fields or from an entity, updates
 * them, and looks them up by id, login, email or tenant. It also finds a person by Azure object id
 * with optional SID and email, lists persons, and changes or queries group membership. Per-person
 * settings are derived here too: time zone with fallback, culture, UTC-to-local conversion, ticket
 * signatures and portrait bytes.
 */
using Mimerex.API.Common.Model.Database;
using System.Threading;

namespace Mimerex.API.Common.Service.Interfaces;

public interface IPersonService
{
    void AddToGroup(int personId, IEnumerable<int> roleIds, int currentUserId = 0);
    /// <summary>
    /// Returns the new person's int id. The Azure object id and tenant id are optional and default
    /// to null.
    /// </summary>
    int Create(string fullName, string login, string email, string phone, string personalNumber, string azureAdObjectId = null, int? azureAdTenantId = null);
    void Update(tPerson person);
    void RemoveFromGroup(int personId, int roleId);
    string GetNameFromMail(string email, string displayName);
    string GetTimeZoneWithFallback(tPerson person);
    DateTime ConvertUtcToPersonLocal(tPerson person, DateTime utcDate);
    System.Globalization.CultureInfo GetLanguage(tPerson person);
    IEnumerable<int> GetGroupMembership(int personId, bool onlyDirectMembership);
    IEnumerable<object> GetCustomList(string columns, string filterCondition, string sorting);
    tPerson GetByAzureIdSidOrEmail(string azureAdObjectId, string userSid = null, string email = null);
    IEnumerable<tPerson> GetAll(bool includeRemoved = false);
    tPerson GetByLogin(string login);
    string GetTimeZoneWithFallback(int personId);
    string GetSignatureForTicket(int personId, int ticketId);
    public int Create(tPerson p);
    int GetUserNodeIdByPersonId(int personId);
    /// <summary>
    /// Unlike the tPerson overload, this overload's personId is optional and defaults to null.
    /// </summary>
    System.Globalization.CultureInfo GetLanguage(int? personId = null);
    byte[] GetPortrait(int personId);
    int? GetIdByObjectId(int objectId);
    bool IsMemberOfGroup(int personId, int roleId);
    tPerson GetById(int personId);
    tPerson GetByEmail(string email);
    IEnumerable<tPerson> GetByAzureTenant(int azureAdTenantId);
    void RecomputePersonManager();
    void InsertToEmailUsage(int personId, string email);
    /// <summary>
    /// The only asynchronous member, and its cancellation token is optional.
    /// </summary>
    Task<bool> IsResponsibleForAssetAsync(int personId, CancellationToken cancellationToken = default);
}
