using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Common;
/// <summary>
/// Static entry points for persons. Each call resolves its service through ActionInvoker and
/// returns its result.
/// </summary>
public static partial class Person
{
    /// <summary>The system person, who acts for background work.</summary>
    public static tPerson GetSystem()
    {
        return ActionInvoker<ISpecialPersonTypeService>.InvokeAction(service => service.GetSystem());
    }

    /// <summary>The guest person, who stands for anonymous senders.</summary>
    public static tPerson GetGuest()
    {
        return ActionInvoker<ISpecialPersonTypeService>.InvokeAction(service => service.GetGuest());
    }

    public static tPerson GetById(int personId)
    {
        return ActionInvoker<IPersonService>.InvokeAction(service => service.GetById(personId));
    }

    public static tPerson GetByEmail(string email)
    {
        return ActionInvoker<IPersonService>.InvokeAction(service => service.GetByEmail(email));
    }

    public static tPerson GetByLogin(string login)
    {
        return ActionInvoker<IPersonService>.InvokeAction(service => service.GetByLogin(login));
    }

    public static tPerson GetByAzureIdSidOrEmail(string azureAdObjectId, string userSid = null, string email = null)
    {
        return ActionInvoker<IPersonService>.InvokeAction(service => service.GetByAzureIdSidOrEmail(azureAdObjectId, userSid, email));
    }

    public static int Create(string fullName, string login, string email, string phone, string personalNumber, string azureAdObjectId = null, int? azureAdTenantId = null)
    {
        return ActionInvoker<IPersonService>.InvokeAction(service => service.Create(fullName, login, email, phone, personalNumber, azureAdObjectId, azureAdTenantId));
    }

    public static void Update(tPerson person)
    {
        ActionInvoker<IPersonService>.InvokeAction(service => service.Update(person));
    }

    public static void AddToGroup(int personId, IEnumerable<int> roleIds)
    {
        ActionInvoker<IPersonService>.InvokeAction(service => service.AddToGroup(personId, roleIds));
    }

    public static void RemoveFromGroup(int personId, int roleId)
    {
        ActionInvoker<IPersonService>.InvokeAction(service => service.RemoveFromGroup(personId, roleId));
    }

    /// <summary>The person's language, else the database's.</summary>
    public static System.Globalization.CultureInfo GetCultureInfoOrDefault(tPerson person)
    {
        return ActionInvoker<IPersonService>.InvokeAction(service => service.GetLanguage(person));
    }

    /// <summary>The id of the person's time zone, else the default one.</summary>
    public static string GetTimezone(tPerson person)
    {
        return ActionInvoker<IPersonService>.InvokeAction(service => service.GetTimeZoneWithFallback(person));
    }

    /// <summary>The UTC time in the person's time zone.</summary>
    public static DateTime ConvertUtcToPersonLocal(tPerson person, DateTime utcDate)
    {
        return ActionInvoker<IPersonService>.InvokeAction(service => service.ConvertUtcToPersonLocal(person, utcDate));
    }

    public static IEnumerable<int> GetGroupMembership(int personId, bool onlyDirectMembership = false)
    {
        return ActionInvoker<IPersonService>.InvokeAction(service => service.GetGroupMembership(personId, onlyDirectMembership));
    }

    /// <summary>The node (object) of the person; the callers cache it as a nullable id.</summary>
    public static int? GetUserNodeIdByPersonId(int personId)
    {
        return ActionInvoker<IPersonService>.InvokeAction(service => service.GetUserNodeIdByPersonId(personId));
    }

    /// <summary>Whether any asset names the person as the one responsible for it.</summary>
    public static Task<bool> IsResponsibleForAssetAsync(int personId, CancellationToken cancellationToken = default)
    {
        return ActionInvoker<IPersonService>.InvokeActionAsync(service => service.IsResponsibleForAssetAsync(personId, cancellationToken));
    }
}
