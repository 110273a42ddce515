/*
 * SettingsSitesModel holds the tile list that each derived model fills in its constructor.
 * SettingsSite describes one tile: a name and description, plus either an action and controller
 * for navigation or a script in Js. The tiles built with a script leave the action and controller
 * empty.
 */
using System.Collections.Generic;

namespace Mimerex.WebApp.Models
{
    public class SettingsSitesModel
    {
        public List<SettingsSite> SettingsSites;
    }

    public class SettingsSite
    {
        /// <summary>
        /// When js is omitted, Js is set to an empty string rather than null.
        /// </summary>
        public SettingsSite(string name, string action, string controller, string description, string js = "")
        {
            Name = name;
            Action = action;
            Controller = controller;
            Description = description;
            Js = js;
        }
        public string Name { get; set; }
        public string Action { get; set; }
        public string Controller { get; set; }
        public string Description { get; set; }
        public string Js { get; set; }
    }

}
