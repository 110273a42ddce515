/*
 * Handles sign-in and sessions: password authentication, session checks, building a
 * ClaimsPrincipal for a tPerson, sign-out, and reading the person id and login type back from
 * claims. Both parse methods return nullable values, so callers must handle null.
 */
using Mimerex.WebApp.Models.Database;
using System.Security.Claims;

namespace Mimerex.WebApp.Service.Common.Interfaces
{
    public interface IAuthenticationService
    {
        /// <summary>
        /// Interface constants are compiled into the code that uses them, so changing a value takes
        /// a rebuild of every assembly that reads it.
        /// </summary>
        public const string PersonIdClaimType = "MimerexPersonId";
        public const string SessionGuidClaimType = "SessionGuid";
        public const string LoginTypeClaimType = "MimerexLoginType";
        /// <summary>
        /// sub is the standard subject claim name in JWT and OpenID Connect.
        /// </summary>
        public const string SubClaimType = "sub";

        int AuthenticateByPassword(string usernameFull, string password, bool infiniteLogin, bool checkPasswordExpiration);
        Task<bool> CheckActiveSessionAsync(string sessionGuid, string currentClientAddress, int personId);
        bool CheckPersonInteractiveLogin(tPerson person);
        ClaimsPrincipal CreatePrincipal(tPerson identity, DateTime logonExpiration, AuthenticationType authenticationType);
        Task DeauthenticateAsync();
        int? ParsePersonIdFromClaimsPrincipal(ClaimsPrincipal claimsPrincipal);
        void FirstUserRegistration(string token);
        AuthenticationType? ParseAuthenticationTypeFromClaimsPrincipal(ClaimsPrincipal claimsPrincipal);

        /// <summary>
        /// Explicit values pin each member's number, so reordering the members leaves stored or
        /// compared numbers unchanged.
        /// </summary>
        public enum AuthenticationType
        {
            Custom = 0,
            Forms = 1,
            EntraId = 2,
            Windows = 3,
        }
    }
}
