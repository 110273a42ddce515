/*
 * Wraps a list of context-menu items, serialized under the key "commands" and starting empty.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Mimerex.WebApp.Models.Commands
{
    public class ContextMenuGroupDto
    {
        [JsonProperty("commands")]
        public List<ContextMenuItemDto> Commands { get; set; } = new();
    }
}
