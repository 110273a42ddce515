/*
 * Resolves whom the current request acts for from the ambient HTTP context. Person and tenant ids
 * come from the "personId" and "tenantId" claims, while the person record, node id and locale are
 * read through a per-person cache whose entries last five minutes. Members built on CurrentPerson
 * go back through that cache on each access.
 */
using System.Security.Claims;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using Mimerex.RestApi.Infrastructure.Helpers;
using Microsoft.AspNetCore.Http;

namespace Mimerex.RestApi.Infrastructure;

public static class PersonPrincipal
{
    public static tPerson? CurrentPerson
    {
        get
        {
            int personId;
            // A missing, unparsable, zero or negative id gives no person.
            if ((personId = GetPersonIdFromHttpContext()) > 0)
            {
                return GetPersonById(personId);
            }

            return null;
        }
    }

    public static int GetPersonIdFromHttpContext()
    {
        string? _personId = (new HttpContextAccessor().HttpContext?.User
            .Identity as ClaimsIdentity)?.Claims.FirstOrDefault(x =>
            x.Type == "personId")?.Value;
            
        // A missing or non-integer claim leaves result at 0 instead of throwing.
        int.TryParse(_personId, out int result);
        return result;
    }

    /// <summary>
    /// Adds a personId claim holding the system person's id, and does nothing without an HTTP
    /// context or a claims identity. Lookups take the first personId claim, so an existing one
    /// still wins.
    /// </summary>
    public static void SetSystemIdentity()
    {
        (new HttpContextAccessor().HttpContext?.User.Identity as ClaimsIdentity)?.AddClaim(new Claim("personId", Person.GetSystem().iPersonId.ToString()));
    }

    private static tPerson GetPersonById(int personId)
    {
        // Person changes can appear up to five minutes late because of this cache.
        return CacheUtil.GetOrCreateCachedDictionaryItem("currentPerson", personId, Person.GetById,
            TimeSpan.FromMinutes(5));
    }

    public static int GetTenantId()
    {
        var _tenantId = (new HttpContextAccessor().HttpContext?.User.Identity as ClaimsIdentity)?.Claims.FirstOrDefault(x => x.Type == "tenantId")?.Value;
        if (int.TryParse(_tenantId, out int result))
        {
            return result;
        }
        // Unlike the person id, a missing or unparsable tenant claim throws.
        throw new ArgumentException("Unknown tenant");
    }

    public static int CurrentPersonId => CurrentPerson?.iPersonId ?? 0;

    public static int CurrentPersonLocaleOrDefault
    {
        get
        {
            if (CurrentPerson is null)
            {
                throw new ArgumentException("User is not authenticated.");
            }
            
            // A locale from the request header overrides the person's stored culture.
            if (CurrentPersonPrefferedLocaleId is int preferredLocaleId)
            {
                return preferredLocaleId;
            }

            return CacheUtil.GetOrCreateCachedDictionaryItem("currentPerson_locale", CurrentPerson.iPersonId,
                (_) => Person.GetCultureInfoOrDefault(CurrentPerson).LCID, TimeSpan.FromMinutes(5));
        }
    }
    


    public static int? CurrentPersonPrefferedLocaleId
    {
        get
        {
            var language = new HttpContextAccessor()?.HttpContext?.Request?.Headers["X-Mimerex-Language"];
            // An absent header converts to a null string, as does a request with no HTTP context.
            return LocaleHelper.GetPreferredLocaleId(language.HasValue ? (string?)language.Value : null);
        }
    }

    /// <summary>
    /// Null for unauthenticated requests.
    /// </summary>
    public static int? CurrentPersonNodeId => CurrentPerson is null ? null 
        : CacheUtil.GetOrCreateCachedDictionaryItem<int, int?>("currentPerson_nodeId", CurrentPerson.iPersonId, Person.GetUserNodeIdByPersonId, TimeSpan.FromMinutes(5));

    public static TimeZoneInfo CurrentPersonTimezone => TimeZoneInfo.FindSystemTimeZoneById(Person.GetTimezone(CurrentPerson!))!;
}
