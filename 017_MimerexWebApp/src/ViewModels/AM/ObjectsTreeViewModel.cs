/*
 * Node data for the object tree. Setup finishes a node in place before it is sent: it turns icon
 * into HTML, with an overlay when the node is an ObjectsTreeAlertViewModel and the helper decides
 * it needs one. It also adds a suffix to the names of default templates when templates are shown.
 */
using static Mimerex.WebApp.Models.Database.tblDict;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Mimerex.WebApp.Models.Objects;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Repository.Common.Interfaces;
using System.Security;
using Mimerex.WebApp.Mappers.AM;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Mappers;

namespace Mimerex.WebApp.ViewModels.AM
{
    public class ObjectsTreeViewModel
    {
        public int id { get; set; }
        public int key { get; set; }
        public string title { get; set; }
        public bool folder { get; set; }
        public bool lazy { get; set; }
        public string tooltip { get; set; }
        public bool drop { get; set; }
        public int? pId { get; set; }
        public bool click { get; set; } = true;
        public string name { get; set; }
        public string icon { get; set; }
        public bool isParent { get; set; }
        public int classId { get; set; }
        public string className { get; set; }
        public bool target { get; set; }
        public bool drag { get; set; }
        public bool isDefaultTemplate { get; set; }

        public virtual IEnumerable<ObjectsTreeAlertViewModel> children { get; set; }

        // build Html string with image and its overlay
        public void Setup(bool showTemplates)
        {                     
            // Plain nodes never get an overlay; only alert nodes are passed to the helper.
            bool showOverlay = false;

            if (this is ObjectsTreeAlertViewModel alert)
            {
                showOverlay = ObjectsTreeHelper.ShouldShowOverlay(alert);
            }

            // Setup overwrites icon, name and title with their finished forms, so a second call
            // would feed its own output back in and add the suffix twice.
            icon = ObjectsTreeHelper.BuildIconHtml(icon, showOverlay);

            // suffix name of a default template
            name = EncodeName(name, showTemplates && isDefaultTemplate);

            // title copies the final name, including any suffix.
            title = name;
        }

        /// <summary>
        /// A null or empty name is returned unchanged with no suffix. Otherwise the suffix is the
        /// localized Default word, lower-cased, in brackets; for example, "Laptop" becomes "Laptop
        /// (default)" when Localization.Default is "Default".
        /// </summary>
        public static string EncodeName(string name, bool createTemplatesSuffix)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }

            var encodedName = name;
            if (createTemplatesSuffix)
            {
                encodedName += $" ({Localization.Default.ToLower()})";
            }

            return encodedName;
        }
    }

    public class ObjectsTreeAlertViewModel : ObjectsTreeViewModel
    {        
        public bool requiredPropertyAlert { get; set; }

        public bool requiredRelationFieldAlert { get; set; }

        public bool importDuplicateAlert { get; set; }

        public bool hideRequiredRelationFieldAlert { get; set; }

        public bool hideRequiredPropertyAlert { get; set; }
    }
}
