/*
 * Declares a lookup of a user's presence by an Azure object id string.
 */
using Mimerex.WebApp.Models.Users;

namespace Mimerex.WebApp.Service.SD.Interfaces;

public interface IUserPresenceService
{
    UserPresence GetUserPresence(string azureObjectId);
}
