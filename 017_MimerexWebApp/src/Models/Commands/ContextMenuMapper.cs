/*
 * Turns a page's command groups and commands into context menu groups and items.
 * GetCommandsWrapper chooses the page's command set, and MapGroup dispatches on each group's type.
 * Commands map recursively into items whose children come from rollable commands or from option
 * providers. For leaf commands, the action resolution step sets OnClick, Href or Disabled from the
 * command's action name, script function, URL and drawer or popup flags. Commands that map to
 * null, such as custom options with no provider or no items, are left out of their lists.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using UrlHelper = Mimerex.WebApp.Infrastructure.UrlHelper;

namespace Mimerex.WebApp.Models.Commands;

internal static class ContextMenuMapper
{
    /// <summary>
    /// A non-empty type is parsed by Enum.Parse&lt;CommandsForPage&gt;, which throws for an
    /// unrecognized name; null or empty selects the Empty page.
    /// </summary>
    internal static CommandsWrapper GetCommandsWrapper(
        ICommandsWrapperService commandsWrapperService,
        string? type,
        string? param1,
        string? param2,
        string? param3)
    {
        if (!string.IsNullOrEmpty(type))
        {
            var pageType = Enum.Parse<CommandsForPage>(type);
            return commandsWrapperService.SetCommands(pageType, param1, param2, param3);
        }

        return commandsWrapperService.SetCommands(CommandsForPage.Empty, param1, param2, param3);
    }

    // --- Groups ---

    internal static ContextMenuGroupDto MapGroup(CommandGroup group)
    {
        // FirstCommandIsClickable and every other unlisted type fall to MapDefaultGroup. The as
        // cast gives null for a CustomOption group of another class, which MapCustomOptionGroup
        // turns into an empty group.
        return group.Type switch
        {
            CommandGroupType.RollableWithOptions => MapRollableWithOptionsGroup(group),
            CommandGroupType.CustomOption => MapCustomOptionGroup(group as CommandWithCustomOption),
            CommandGroupType.JustIcon => MapJustIconGroup(group),
            _ => MapDefaultGroup(group)
        };
    }

    private static ContextMenuGroupDto MapCustomOptionGroup(CommandWithCustomOption? group)
    {
        // Without a provider, or with no option items, the group is empty rather than null;
        // otherwise it holds one parent item with the options as children.
        if (group?.OptionModel is not IContextMenuOptionProvider provider)
        {
            return new ContextMenuGroupDto();
        }

        var optionItems = provider.GetContextMenuItems()
            .Select(MapOptionItem)
            .ToList();

        if (optionItems.Count == 0)
        {
            return new ContextMenuGroupDto();
        }

        return new ContextMenuGroupDto
        {
            Commands =
            [
                new ContextMenuItemDto
                {
                    Text = group.Text,
                    Icon = group.Icon?.FabricIconName,
                    IconClass = group.Icon?.IconClass,
                    Children = optionItems
                }
            ]
        };
    }

    private static ContextMenuGroupDto MapRollableWithOptionsGroup(CommandGroup group)
    {
        var chooserGroup = group as CommandChooserGroup;

        // Hidden commands and those that map to null are dropped. The parent's text prefers
        // VariableText when the group is a CommandChooserGroup with that text set.
        var children = group.Commands
            .Where(x => !x.HideInContextMenu)
            .Select(MapCommand)
            .Where(x => x != null)
            .ToList();

        return new ContextMenuGroupDto
        {
            Commands =
            [
                new ContextMenuItemDto
                {
                    Text = chooserGroup?.VariableText ?? group.Text,
                    Icon = group.Icon?.FabricIconName,
                    IconClass = group.Icon?.IconClass,
                    Children = children
                }
            ]
        };
    }

    /// <summary>
    /// Gives a single item with no children; its click handler is the group's Function with any
    /// leading "onclick=" removed.
    /// </summary>
    private static ContextMenuGroupDto MapJustIconGroup(CommandGroup group)
    {
        return new ContextMenuGroupDto
        {
            Commands =
            [
                new ContextMenuItemDto
                {
                    Text = group.Text,
                    Icon = group.Icon?.FabricIconName,
                    IconClass = group.Icon?.IconClass,
                    OnClick = !string.IsNullOrEmpty(group.Function) ? ExtractOnClick(group.Function) : null
                }
            ]
        };
    }

    private static ContextMenuGroupDto MapDefaultGroup(CommandGroup group)
    {
        var dto = new ContextMenuGroupDto();

        // For FirstCommandIsClickable, FirstCommand goes first and, unlike the commands that
        // follow, is not checked against HideInContextMenu.
        if (group.Type == CommandGroupType.FirstCommandIsClickable && group.FirstCommand != null)
        {
            var first = MapCommand(group.FirstCommand);
            if (first != null)
            {
                dto.Commands.Add(first);
            }
        }

        foreach (var command in group.Commands.Where(x => !x.HideInContextMenu))
        {
            var item = MapCommand(command);
            if (item != null)
            {
                dto.Commands.Add(item);
            }
        }

        return dto;
    }

    // --- Commands ---

    private static ContextMenuItemDto? MapCommand(Command command)
    {
        // Custom option commands build their own item and may return null, which callers filter
        // out.
        if (command is CommandWithCustomOption customOption)
        {
            return MapCustomOptionCommand(customOption);
        }

        var item = new ContextMenuItemDto
        {
            Text = command.Text,
            Icon = command.Icon?.FabricIconName,
            IconClass = command.Icon?.IconClass,
            CssClass = command.Class,
            Separator = command.Separator,
            Target = command.Target
        };

        switch (command)
        {
            // The item's text becomes ClickableCommandName and its click action is resolved from
            // FirstCommand, while all Commands become children.
            case RollableAndClickableCommand rollableClickable:
                item.Text = rollableClickable.ClickableCommandName;
                ResolveAction(rollableClickable.FirstCommand, item);
                item.Children = MapChildren(rollableClickable.Commands);
                break;

            // A plain rollable command opens a submenu and gets no action of its own.
            case RollableCommand rollable:
                item.Children = MapChildren(rollable.Commands);
                break;

            default:
                ResolveAction(command, item);
                break;
        }

        return item;
    }

    private static ContextMenuItemDto? MapCustomOptionCommand(CommandWithCustomOption customOption)
    {
        if (customOption.OptionModel is not IContextMenuOptionProvider provider)
        {
            return null;
        }

        var optionItems = provider.GetContextMenuItems()
            .Select(MapOptionItem)
            .ToList();

        if (optionItems.Count == 0)
        {
            return null;
        }

        return new ContextMenuItemDto
        {
            Text = customOption.Text,
            Icon = customOption.Icon?.FabricIconName,
            IconClass = customOption.Icon?.IconClass,
            Children = optionItems
        };
    }

    private static ContextMenuItemDto? MapOptionItem(ContextMenuOptionItem item)
    {
        // Separator entries carry only the separator flag and drop any text or handler.
        if (item.IsSeparator)
        {
            return new ContextMenuItemDto { Separator = true };
        }

        return new ContextMenuItemDto
        {
            Text = item.Text,
            Icon = item.Icon,
            IconClass = item.IconClass,
            OnClick = item.OnClick,
            Color = item.Color,
            Selected = item.Selected,
            Selectable = item.Selectable
        };
    }

    /// <summary>
    /// Maps each command and removes nulls; the ! only silences the nullability warning for the
    /// filtered list.
    /// </summary>
    private static List<ContextMenuItemDto> MapChildren(IEnumerable<Command> commands)
    {
        return commands
            .Select(MapCommand)
            .Where(x => x != null)
            .ToList()!;
    }

    // --- Action resolution ---

    private static void ResolveAction(Command command, ContextMenuItemDto item)
    {
        // Notification and custom command actions wrap the built URL in a script call; for
        // example, CustomCommand with Url "/x" gives CustomCommandControl('/x', true).
        // CommandsForAction only disables the item.
        switch (command.Action)
        {
            case "GetNotifications":
            case "CancelNotifications":
                item.OnClick = $"NotificationsStuff('{BuildHref(command)}')";
                break;

            case "CustomCommand":
                item.OnClick = $"CustomCommandControl('{BuildHref(command)}', true)";
                break;

            case "CommandsForAction":
                item.Disabled = true;
                break;

            default:
                ResolveDefaultAction(command, item);
                break;
        }
    }

    private static void ResolveDefaultAction(Command command, ContextMenuItemDto item)
    {
        // A function takes priority over a URL. With PutUrlIntoJSFunction, each #placeholder# in
        // Function is replaced by the URL, so "run('#placeholder#')" with Url "/a" becomes
        // "run('/a')"; otherwise a non-empty Function is used as the handler.
        if (command.PutUrlIntoJSFunction)
        {
            item.OnClick = command.Function?.Replace("#placeholder#", BuildHref(command));
            return;
        }

        if (!string.IsNullOrEmpty(command.Function))
        {
            item.OnClick = ExtractOnClick(command.Function);
            return;
        }

        // An explicit Url takes priority over building one from action and controller; with
        // neither, the item gets no link and no handler. An empty action is the controller's
        // default one (Index), as the bar's and the first context menu's links give it.
        var url = !string.IsNullOrEmpty(command.Url)
            ? command.Url
            : BuildHrefFromAction(command);

        if (url == null)
        {
            return;
        }

        // Href is set whatever the open mode; a drawer wins over a popup when both flags are set.
        item.Href = url;

        if (command.OpenInDrawer)
        {
            item.OnClick = $"openDrawer(event, '{url}')";
        }
        else if (command.OpenInPopup)
        {
            item.OnClick = BuildPopupOnClick(command, url);
        }
    }

    private static string? BuildHrefFromAction(Command command)
    {
        // Without a controller no URL is built, even if Action is set.
        if (string.IsNullOrEmpty(command.Controller))
        {
            return null;
        }

        return UrlHelper.DefaultAction(command.Action, command.Controller, command.RouteVariables);
    }

    private static string? BuildHref(Command command)
    {
        // Unlike BuildHrefFromAction, this builds from action and controller without checking that
        // Controller is set.
        if (string.IsNullOrEmpty(command.Url))
        {
            return UrlHelper.DefaultAction(command.Action, command.Controller, command.RouteVariables);
        }

        return command.Url;
    }

    private static string BuildPopupOnClick(Command command, string url)
    {
        // A query separator is appended: "/a" becomes "/a?" and "/a?id=1" becomes "/a?id=1&".
        // CancelApproval actions call cancelApproval instead of openPopup.
        var separator = url.Contains('?') ? "&" : "?";
        var popupUrl = url + separator;

        return command.Action == "CancelApproval"
            ? $"cancelApproval('{popupUrl}')"
            : $"openPopup(event, '{popupUrl}')";
    }

    private static string? ExtractOnClick(string function)
    {
        const string prefix = "onclick=";
        // The prefix test ignores case, so "onClick=go()" yields "go()"; text without the prefix
        // is returned unchanged.
        return function.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
            ? function[prefix.Length..]
            : function;
    }
}
