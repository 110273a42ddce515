/*
 * Describes one tab of a detail page and the icons it can show. The three constructors cover
 * different uses: a common tab with name, URL, mode and icons; a bare tab of a given type; and a
 * typed tab driven by an OnClick handler with a CSS class and icon name. Any property the chosen
 * constructor leaves unset keeps its default.
 */
using System.Collections.Generic;

namespace Mimerex.WebApp.Models.Detail
{
    public class DetailBaseTabModel
    {
        #region ctors
        public DetailBaseTabModel(string name, string displayName, string url, DetailTabMode tabMode = DetailTabMode.Communication, TabIcon startIcon = null, TabIcon endIcon = null)
        {
            Name = name;
            DisplayName = displayName;
            Url = url;
            // This constructor always sets TabType.Common; a tab of any other type needs one of
            // the two constructors below.
            Type = TabType.Common;
            TabMode = tabMode;
            StartIcon = startIcon;
            EndIcon = endIcon;
        }

        public DetailBaseTabModel(TabType type)
        {
            Type = type;
        }

        /// <summary>
        /// Leaves Name and Url null, so the tab acts through OnClick instead of a URL.
        /// </summary>
        public DetailBaseTabModel(TabType type, string displayName, string onClick, string tabClass = "", string iconName = null)
        {
            DisplayName = displayName;
            Type = type;
            OnClick = onClick;
            TabClass = tabClass;
            IconName = iconName;
        }

        #endregion

        /// <summary>
        /// Stays true unless set afterwards, because none of the constructors assigns it.
        /// </summary>
        public bool SingleTab { get; set; } = true;
        public string Name { get; set; }
        public TabType Type { get; set; }
        public string OnClick { get; set; }
        public string DisplayName { get; set; }
        public bool Active { get; set; }
        public TabIcon StartIcon { get; set; }
        public TabIcon EndIcon { get; set; }
        public string Url { get; set; }
        public List<DetailBaseTabModel> ChildTabs { get; set; }
        public bool ShowTabCount { get; set; } = false;
        /// <summary>
        /// The setter is internal, so code outside this assembly can set TabClass only through the
        /// third constructor.
        /// </summary>
        public string TabClass { get; internal set; }
        public DetailTabMode TabMode { get; set; }
        public bool IsRadioButton { get; set; }
        public string IconName { get; set; }
    }
    
    public class TabIcon
    {
        /// <summary>
        /// Lets a TabIcon be built with an object initializer, for example to set CssClass, which
        /// the other constructor leaves null.
        /// </summary>
        public TabIcon()
        {
            
        }

        public TabIcon(string name, string description = null, string handlerName = null)
        {
            Name = name;
            Description = description;
            HandlerName = handlerName;
        }

        public string Name { get; set; }
        public string HandlerName { get; set; }

        /// <summary>
        /// Textova nabovedu pri najeti mysi
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// <see langword="Optional"/> CSS trida, ktera se ma pridat k ikoně
        /// </summary>
        public string CssClass { get; set; }
    }
}
