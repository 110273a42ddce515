/*
 * Builds the JSON for a context menu from the command groups chosen for the given type and
 * parameters. The groups are mapped to DTOs, empty groups are dropped, and a copy-link entry is
 * added when the caller is a ticket or act page. AppendCopyLinkGroup runs after the mapping and
 * filtering, so its group, when added, is last.
 */
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Localization = Mimerex.WebApp.Resources.Localization;

namespace Mimerex.WebApp.Controllers.Common
{
    public class CommandsController : Controller
    {
        private readonly ICommandsWrapperService _commandsWrapperService;

        public CommandsController(ICommandsWrapperService commandsWrapperService)
        {
            _commandsWrapperService = commandsWrapperService;
        }
        [HttpPost]
        public JsonResult ContextMenuJson(string type, string param1 = "", string param2 = "", string param3 = "", Dictionary<string, string> additionalParameters = null)
        {
            CommandsWrapper commandsWrapper = ContextMenuMapper.GetCommandsWrapper(_commandsWrapperService, type, param1, param2, param3);

            // Extra parameters are attached only when there is at least one group; a null
            // dictionary becomes an empty one.
            if (commandsWrapper.ContextMenuGroups.Any())
                commandsWrapper.AdditionalParameters = additionalParameters ?? new Dictionary<string, string>();

            var commandGroups = commandsWrapper.ContextMenuGroups
                .Select(ContextMenuMapper.MapGroup)
                .Where(g => g.Commands.Count > 0)
                .ToList();

            AppendCopyLinkGroup(commandGroups, additionalParameters);

            var _result = new { Commands = commandGroups };
            return Json(_result);
        }

        private void AppendCopyLinkGroup(List<ContextMenuGroupDto> groups, Dictionary<string, string> additionalParameters)
        {
            string forPage = additionalParameters?.GetValueOrDefault("forPage") ?? "";
            // Any other page, or no forPage entry, gets no copy link.
            if (forPage != "Tickets" && forPage != "Act")
                return;

            string entityIdStr = additionalParameters?.GetValueOrDefault("EntityId") ?? "0";
            // A missing, non-numeric or zero EntityId adds nothing. For example, forPage Tickets
            // with EntityId 42 links to Ticket/Index with id 42.
            if (!int.TryParse(entityIdStr, out int entityId) || entityId == 0)
                return;

            string controllerName = forPage == "Tickets" ? "Ticket" : "Act";
            // Passing the request scheme makes the URL absolute, so the copied link works outside
            // the site.
            string url = Url.Action("Index", controllerName, new { id = entityId }, Request.Scheme);

            groups.Add(new ContextMenuGroupDto
            {
                Commands = new List<ContextMenuItemDto>
                {
                    new ContextMenuItemDto
                    {
                        Text = Localization.CopyLink,
                        Icon = "link_20_regular",
                        OnClick = $"copyTextToClipboard('{url}')"
                    }
                }
            });
        }
    }
}
