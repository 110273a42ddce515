/*
 * Turns the request's values into an EmptyResultModel and renders the "PopupEmpty" view with it,
 * without loading or changing any stored data. What the view does with the refresh, detail-opening
 * and toast flags is decided there.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Microsoft.AspNetCore.Mvc;
using System;

namespace Mimerex.WebApp.Controllers.Common
{
    [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
    public class PopupEmptyController : Infrastructure.Controller
    {
        public PopupEmptyController() : base("", AppIds.SD)
        {
        }
        /// <summary>
        /// Every parameter is optional, so a bare request yields Id 0, false flags and null
        /// strings, except NewEntityName, which defaults to an empty string.
        /// </summary>
        public ActionResult Index(int id = 0, string page = null, bool refreshAllRows = false,
            string suggestFieldType = null, bool doNotRefreshMainTreeOrGrid = false,
            string NewEntityName = "", bool forceOpenDetail = false,
            string toastTitle = null, string toastMessage = null, string toastIntent = null)
        {
            var vData = new EmptyResultModel
            {
                Id = id,
                Page = page,
                RefreshAllRows = refreshAllRows,
                SuggestFieldType = suggestFieldType,
                DoNotRefreshMainTreeOrGrid = doNotRefreshMainTreeOrGrid,
                NewEntityName = NewEntityName,
                ForceOpenDetail = forceOpenDetail,
                ToastTitle = toastTitle,
                ToastMessage = toastMessage,
                ToastIntent = toastIntent
            };
            // The view name is given explicitly because, by convention, this Index action would
            // otherwise look for an "Index" view.
            return View("PopupEmpty", vData);
        }
    }
}
