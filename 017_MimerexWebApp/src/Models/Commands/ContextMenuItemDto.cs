/*
 * Describes one context-menu entry for Newtonsoft JSON serialization, covering label, icon, link,
 * click handler, state flags and color.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Mimerex.WebApp.Models.Commands
{
    // JSON property names match the keys of the client-side menu entry object.
    public class ContextMenuItemDto
    {
        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("icon")]
        public string Icon { get; set; }

        [JsonProperty("iconClass")]
        public string IconClass { get; set; }

        [JsonProperty("cssClass")]
        public string CssClass { get; set; }

        [JsonProperty("href")]
        public string Href { get; set; }

        [JsonProperty("target")]
        public string Target { get; set; }

        /// <summary>
        /// The click handler is carried as a string, not a delegate, so the client receives it as
        /// text.
        /// </summary>
        [JsonProperty("onClick")]
        public string OnClick { get; set; }

        [JsonProperty("separator")]
        public bool Separator { get; set; }

        [JsonProperty("disabled")]
        public bool Disabled { get; set; }

        /// <summary>
        /// Nests entries recursively for submenus; unlike the group's list it has no initializer,
        /// so it stays null unless set.
        /// </summary>
        [JsonProperty("children")]
        public List<ContextMenuItemDto> Children { get; set; }

        [JsonProperty("selected")]
        public bool Selected { get; set; }

        [JsonProperty("color")]
        public string Color { get; set; }

        [JsonProperty("selectable")]
        public bool Selectable { get; set; }
    }
}
