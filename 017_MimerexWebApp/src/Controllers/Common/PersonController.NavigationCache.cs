/*
 * Two POST actions record whether the admin or Sd navigation is collapsed in the current user's
 * settings, returning an empty response.
 */
using Mimerex.WebApp.Infrastructure;
using Microsoft.AspNetCore.Mvc;

namespace Mimerex.WebApp.Controllers.Common
{
    public partial class PersonController : Mimerex.WebApp.Infrastructure.Controller
    {
        [HttpPost]
        public void SetAdminNavigationCache(bool collapsed)
        {
            // If the request omits collapsed, binding leaves it false, and false is stored.
            CurrentUserSettings.AdminNavigationCollapsed.Value = collapsed;
        }

        [HttpPost]
        public void SetSdNavigationCache(bool collapsed)
        {
            CurrentUserSettings.SdNavigationCollapsed.Value = collapsed;
        }
    }
}
