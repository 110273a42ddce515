/*
 * Gives access to the signed-in person: id, tPerson record, locale, roles, authentication type,
 * language and preview settings, first-login state, and node rights checks.
 */
using Mimerex.WebApp.Models.Database;
using Microsoft.AspNetCore.Http;

namespace Mimerex.WebApp.Service.Common.Interfaces
{
    public interface ICurrentPersonService
    {
        public int GetCurrentPersonId();
        public tPerson GetCurrentPerson();
        /// <summary>
        /// The LCID of the signed-in person's language, else the database's.
        /// </summary>
        public int GetLocaleId();
        public bool IsInRole(string role);
        public IAuthenticationService.AuthenticationType? GetCurrentPersonAuthenticationType();
        public void ClearCacheForCurrentPerson();
        public void UpdatePreferredLanguage(int localeId);
        public bool HasInsiderPreviewEnabled();
        public bool IsUserFirstLogin();
        /// <summary>
        /// Takes the HttpContext, so the default language can draw on the current request.
        /// </summary>
        public int GetDefaultLanguageOnFirstLogin(HttpContext httpContext);
        /// <summary>
        /// The read-right check comes in synchronous and asynchronous forms; HaveNodeRights takes a
        /// tPerson.NodeRights value instead.
        /// </summary>
        public bool HaveNodeReadRight(int nodeId);
        public Task<bool> HaveNodeReadRightAsync(int nodeId, CancellationToken cancellationToken);
        public bool HaveNodeRights(int nodeId, tPerson.NodeRights rights);

        bool ShowEntraLogin();
    }
}
