/*
 * Describes navigation entries. A Site carries its text, active flag, routing, icon, count, an
 * optional custom command id and an optional URL, along with two nested lists: ChildSite entries
 * and further Site entries. The constructor creates both lists empty, so callers can add to them
 * without checking for null. A ChildSite is a simpler entry that has only text, an active flag,
 * routing and an id.
 */
using System.Collections.Generic;

namespace Mimerex.WebApp.Models
{
    public class Site
    {
        public string Text { get; set; }
        public bool Active { get; set; }
        public string Action { get; set; }
        public string Controller { get; set; }
        /// <summary>
        /// The constructor does not set this property, so it stays null until a caller assigns it.
        /// </summary>
        public object LinkParam { get; set; }
        public string SiteId { get; set; }
        public string Icon { get; set; }
        public int Count { get; set; }

        public List<ChildSite> ChildList { get; set; }
        public List<Site> SitesList { get; set; }

        public int CustomGeneralCommandId { get; set; }

        public string Url { get; set; }

        /// <summary>
        /// Only the text, active flag, action and controller are required. The optional values
        /// default to null, and the count and command id default to 0.
        /// </summary>
        public Site(
            string text,
            bool active,
            string action,
            string controller,
            string siteId = null,
            string icon = null,
            int customGeneralCommandId = 0,
            string url = null,
            int count = 0)
        {
            Text = text;
            Active = active;
            Action = action;
            Controller = controller;
            Icon = icon;
            Count = count;
            CustomGeneralCommandId = customGeneralCommandId;
            Url = url;
            SiteId = siteId;
            // Both lists are always created here, and an entry with no children simply has empty
            // lists.
            ChildList = new List<ChildSite>();
            SitesList = new List<Site>();
        }
    }

    public class ChildSite
    {
        public string Text { get; set; }
        public bool Active { get; set; }
        public string Action { get; set; }
        public string Controller { get; set; }
        public string SiteId { get; set; }

        /// <summary>
        /// Unlike Site, every value here is required and there are no nested lists.
        /// </summary>
        public ChildSite(string text, bool active, string action, string controller, string siteId)
        {
            Text = text;
            Active = active;
            Action = action;
            Controller = controller;
            SiteId = siteId;
        }
    }
}
