/*
 * Builds the command groups offered on a range of pages: detect profiles, workloads, new acts,
 * periodic alerts, print report templates, form editors, section import, software license
 * security, object detail tabs, link diagrams and the objects tree. Every method shown starts a
 * fresh CommandsWrapper, fills its General, Second, Third, Others or ContextMenu sections, and
 * returns it. Most groups come from `_commandGroupService.GetPredefinedCommandGroup`. Parameters
 * arrive as `object?`, either as a typed helper or as a string form that is deserialized from
 * JSON. Which groups appear depends on selection counts, helper flags, the current person's roles,
 * object rights and activation flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.AM;
using static Mimerex.API.AM.Model.ObjectClass;
using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.SD;
using Mimerex.WebApp.Service.SD.Interfaces;
using Mimerex.WebApp.ViewModels;
using Newtonsoft.Json;

namespace Mimerex.WebApp.Service.Common.Commands;

public partial class CommandsWrapperService : ICommandsWrapperService
{
    /// <summary>
    /// The selection count is read from param1. The edit/delete group is added only when the count
    /// is positive, and it receives the raw param1. A count of zero or less returns an empty
    /// wrapper.
    /// </summary>
    private CommandsWrapper CommandsForDetectProfileIndex(object? param1)
    {
        CommandsWrapper commandsWrapper = new CommandsWrapper();
        int selectedItemsCount = Command.GetIntFromObject(param1);
        if (selectedItemsCount > 0)
        {
            commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.EditAndDeleteDetectProfile, param1));
        }

        return commandsWrapper;
    }

    /// <summary>
    /// The add group is always present. Edit/delete is added only when exactly one workload is
    /// selected, so a selection of 0 or of 2 or more shows only the add command.
    /// </summary>
    private CommandsWrapper CommandsForWorkLoads(object? selectedItemsCount)
    {
        CommandsWrapper commandsWrapper = new CommandsWrapper();
        commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddWorkLoad));
        if (Command.GetIntFromObject(selectedItemsCount) == 1)
        {
            commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.EditAndDeleteWorkLoad));
        }

        return commandsWrapper;
    }

    private CommandsWrapper CommandsForNewAct(object? commandHelper)
    {
        // A typed ActNewHelper is used directly. Any other value has its string form parsed as
        // JSON into the helper.
        ActNewHelper actNewHelper = (commandHelper as ActNewHelper) ?? JsonConvert.DeserializeObject<ActNewHelper>(commandHelper.ToString());
        CommandsWrapper commandsWrapper = new CommandsWrapper();
        // Kind id 1 gets the SubmitSend group and every other kind gets SubmitOk. Either way the
        // submit group comes before Attachment.
        if (actNewHelper.SelectedActKindId == 1)
        {
            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SubmitSend));
        }
        else
        {
            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SubmitOk));
        }

        commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.Attachment));
        // The flag starts true, so an empty ticket list keeps it true. It is cleared at the first
        // ticket where the user is not only a requester.
        bool hasAllRequesterRole = true;
        IEnumerable<int> ticketIds;
        if (actNewHelper.BulkAction)
        {
            // Bulk actions carry a comma-separated id list, so "12,15" yields 12 and 15. The
            // Select is lazy, so int.Parse runs during the loop below and a non-numeric or empty
            // entry throws there.
            ticketIds = actNewHelper.TicketIds.Split(',').Select(int.Parse);
        }
        else
        {
            ticketIds = new int[1] { actNewHelper.TicketId };
        }

        // The loop stops at the first failing ticket, because one failing ticket is enough to
        // decide the result.
        foreach (int ticketId in ticketIds)
        {
            if (!PersonPrincipal.CurrentPerson.IsOnlyTicketAnyRequesterRole(ticketId))
            {
                hasAllRequesterRole = false;
                break;
            }
        }

        if (!hasAllRequesterRole)
        {
            // The act kind chooser is offered as soon as the user holds some role beyond requester
            // on at least one ticket.
            commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ActKindChooser, actNewHelper));
        }

        // The move-to-state chooser is limited to a single ticket. The service may return null for
        // it, which the check below filters out.
        if (!actNewHelper.BulkAction && !hasAllRequesterRole)
        {
            CommandGroup moveToStateGroup = _commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.MoveToStateChooser, actNewHelper);
            if (moveToStateGroup != null)
            {
                commandsWrapper.SecondSection.Groups.Add(moveToStateGroup);
            }
        }

        return commandsWrapper;
    }

    private CommandsWrapper CommandsForPeriodicAlertsIndex(object? param1, object? param2)
    {
        CommandsWrapper commandsWrapper = new CommandsWrapper();
        // Only a boxed `true` turns this on. Null, false or any non-bool value all count as false.
        bool showOnlyAllowed = param2 is bool && (bool)param2;
        if (!showOnlyAllowed)
        {
            // Creating alerts is hidden while the list is restricted to allowed alerts.
            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.CreatePeriodicAlert));
        }

        if (Command.GetIntFromObject(param1) != 0)
        {
            // The edit group is added for any non-zero count, including negative values, and it
            // receives the same showOnlyAllowed flag.
            commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.EditDeleteAndAllowOrForbidPeriodicAlert, param1, showOnlyAllowed));
        }

        return commandsWrapper;
    }

    private CommandsWrapper CommandsForPrintReportTemplatesIndex(object? param1)
    {
        CommandsWrapper commandsWrapper = new CommandsWrapper();
        // Upload is always offered. Edit/delete is added only when param1 converts to a non-zero
        // count.
        commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.UploadPrintReportTemplate));
        if (Command.GetIntFromObject(param1) != 0)
        {
            commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.EditDeletePrintReportTemplate, param1));
        }

        return commandsWrapper;
    }

    private CommandsWrapper CommandsForNewFormEditorIndex(object? typeId, object? isEditorShown, object? multipleServicesSelected)
    {
        CommandsWrapper commandsWrapper = new CommandsWrapper();
        // The editor flag is parsed from the argument's string form, so only "true" or "false" in
        // any letter case is accepted. Any other value makes bool.Parse throw.
        bool editorShown = bool.Parse(isEditorShown.ToString());
        commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SaveAndExit));
        commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.FormKindChooser, editorShown));
        // Unlike the chooser above, this group receives the unparsed isEditorShown object together
        // with typeId and the multiple-services flag.
        commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.NewFormEditorOthers, typeId, isEditorShown, multipleServicesSelected));
        return commandsWrapper;
    }

    private CommandsWrapper CommandsForStateFormEditorIndex()
    {
        CommandsWrapper commandsWrapper = new CommandsWrapper();
        commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SaveAndExit));
        // The JavaScript command appears only when either the custom apps feature or the advanced
        // workflow feature is activated. Otherwise the page shows only SaveAndExit.
        if (ActivationHelper.IsSdCustomAppsActivated || ActivationHelper.IsSDAdvancedWorkflowActivated)
        {
            CommandGroup commandGroup = new CommandGroup(showInContextMenu: true);
            // The command is built by hand rather than taken from the service. Its attribute
            // string calls the `formEditor` jQuery plugin on `#form-editor` to open the JavaScript
            // popup.
            commandGroup.Commands.Add(new Command(Localization.Javascript, "", "", null, "", "onclick=$('#form-editor').formEditor(null,'openJavascriptPopup');", new CommandIcon(null, "javascript_20_regular")));
            commandsWrapper.SecondSection.Groups.Add(commandGroup);
        }

        return commandsWrapper;
    }

    private CommandsWrapper CommandsForImportSections()
    {
        CommandsWrapper commandsWrapper = new CommandsWrapper();
        // The section import page always gets this single group.
        commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ImportSections));
        return commandsWrapper;
    }

    private CommandsWrapper CommandsForSoftwareLicenseSecurityIndex(object? param1)
    {
        CommandsWrapper commandsWrapper = new CommandsWrapper();
        // Adding a license right is always offered. Edit/delete is added only for a non-zero value
        // in param1.
        commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddSoftwareLicenseRight));
        if (Command.GetIntFromObject(param1) != 0)
        {
            commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.EditDeleteSoftwareLicenseRight, param1));
        }

        return commandsWrapper;
    }

    private CommandsWrapper CommandsForObjectDetailProperties(object? param1, object? param2)
    {
        CommandsWrapper cwWrapper = new CommandsWrapper();
        // param1 is either a typed ObjectDetailPropertiesHelper or a JSON string for
        // EditPropertyValueHelper. Only the JSON path supplies kindId, canModify and
        // parentObjectId, so the typed path keeps 0, false and null.
        bool isParamDetailHelper = param1 is ObjectDetailPropertiesHelper;
        bool isOnNewPage;
        bool isTemplate;
        List<int> classIds;
        List<int> objectIds;
        int kindId = 0;
        bool canModify = false;
        int? parentObjectId = null;
        if (isParamDetailHelper)
        {
            ObjectDetailPropertiesHelper paramDetailHelper = (ObjectDetailPropertiesHelper)param1;
            isOnNewPage = paramDetailHelper.IsOnNewPage;
            isTemplate = paramDetailHelper.IsTemplate;
            classIds = paramDetailHelper.ClassIds;
            objectIds = paramDetailHelper.ObjectIds;
        }
        else
        {
            // The explicit string cast means any param1 that is neither the helper nor a string
            // throws InvalidCastException.
            EditPropertyValueHelper editPropertyValueHelper = JsonConvert.DeserializeObject<EditPropertyValueHelper>((string)param1);
            isOnNewPage = editPropertyValueHelper.IsOnNewPage;
            isTemplate = editPropertyValueHelper.IsTemplate;
            classIds = editPropertyValueHelper.ClassIds;
            objectIds = editPropertyValueHelper.ObjectIds;
            kindId = editPropertyValueHelper.KindId;
            canModify = editPropertyValueHelper.CanModify;
            parentObjectId = editPropertyValueHelper.ParentObjectId;
        }

        if (isOnNewPage)
        {
            // The show-tree group gets the first object id, or null when the id list itself is
            // null.
            cwWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ObjectDetailShowTree, objectIds?.FirstOrDefault(), isTemplate));
        }

        if (isTemplate)
        {
            if (PersonPrincipal.CurrentPerson.IsAMAdmin() || PersonPrincipal.CurrentPerson.IsAdmin() || PersonPrincipal.CurrentPerson.IsSettingsManager())
            {
                // In the template branch the AddProperty flag is false, while the object branch
                // below passes true.
                cwWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddProperty, param1, false));
                // Managing properties needs the JSON path, no parent object and a positive kind
                // id. The typed helper path therefore never shows it.
                if (!isParamDetailHelper && !parentObjectId.HasValue && kindId > 0)
                {
                    cwWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ManageProperty, param1));
                }
            }
        }
        else if (!PersonPrincipal.Current.InsiderPreview)
        {
            // An object counts as real when class ids exist and the first class id is not a
            // defined member of ObjectsWithoutTemplate.
            bool isFromRealObject = classIds != null && !Enum.IsDefined(typeof(ObjectsWithoutTemplate), classIds.First());
            if (isFromRealObject)
            {
                // On the typed path AM admins pass without a lookup. Everyone else, and every JSON
                // caller, needs the modify right on the first object id.
                bool hasObjectRightToEdit = (isParamDetailHelper && PersonPrincipal.CurrentPerson.IsAMAdmin()) || ObjectRight.CheckForUser(PersonPrincipal.CurrentPersonId, objectIds.First(), Mimerex.API.AM.Model.ObjectRight.Right.APARIGHT_MODIFY);
                // The single `|` evaluates both bool operands but gives the same result as `||`.
                // The typed path always passes because kindId stays 0. A JSON request with kindId
                // 5 and canModify false shows no edit group.
                if (hasObjectRightToEdit && ((kindId == 0) | canModify))
                {
                    cwWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.EditPropertyValue, param1, canModify));
                }

                // Administrators of any kind may add properties to a real object even when they
                // lack the edit right checked above.
                if (PersonPrincipal.CurrentPerson.IsAMAdmin() || PersonPrincipal.CurrentPerson.IsAdmin() || PersonPrincipal.CurrentPerson.IsSettingsManager())
                {
                    cwWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddProperty, param1, true));
                }
            }
        }

        // The Others section always gets the object index group, labeled with the template or
        // object caption that matches isTemplate.
        string htmlHelperName = isTemplate ? Localization.ThisTemplate : Localization.ThisObject;
        cwWrapper.OthersSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ObjectIndex, param1, htmlHelperName, false));
        return cwWrapper;
    }

    private CommandsWrapper CommandsForObjectDetailCustom(object? param1, object? param2)
    {
        CommandsWrapper cwWrapper = new CommandsWrapper();
        ObjectDetailPropertiesHelper detailHelper = param1 as ObjectDetailPropertiesHelper;
        // Only a typed helper can enable the show-tree group. A string or null param1 skips it but
        // still gets the index group.
        if (detailHelper != null && detailHelper.IsOnNewPage)
        {
            cwWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ObjectDetailShowTree, detailHelper.ObjectIds?.FirstOrDefault(), detailHelper.IsTemplate));
        }

        // param2 is converted to a bool and forwarded as the index group's flag.
        cwWrapper.OthersSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ObjectIndex, param1, Command.GetBoolFromObject(param2)));
        return cwWrapper;
    }

    private CommandsWrapper CommandsForObjectDetailRelatedTickets(object? detailHelper)
    {
        CommandsWrapper cwWrapper = new CommandsWrapper();
        ObjectDetailRelatedTicketsHelper paramHelperNew = detailHelper as ObjectDetailRelatedTicketsHelper;
        if (paramHelperNew == null)
        {
            // Falls back to parsing the argument's string form as JSON when it is not already the
            // typed helper.
            paramHelperNew = JsonConvert.DeserializeObject<ObjectDetailRelatedTicketsHelper>(detailHelper.ToString());
        }

        if (paramHelperNew.IsOnNewPage)
        {
            cwWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ObjectDetailShowTree, paramHelperNew.ObjectIds?.FirstOrDefault(), paramHelperNew.IsTemplate));
        }

        // A SectionService instance is created here for this one lookup.
        ISectionService _sectionService = new SectionService();
        // Sections are looked up for the first class id, which is 0 when the list is empty,
        // together with the current user's id and locale.
        List<tHdSection> sectionList = _sectionService.GetSectionsForObjectClass(paramHelperNew.ClassIds.FirstOrDefault(), PersonPrincipal.CurrentPersonId, PersonPrincipal.CurrentPerson.LocaleId()).ToList();
        // If any sections are available, the new-ticket command lists them for the first object.
        // Otherwise a plain new-ticket command is shown, but only to users who are not only
        // requesters or who hold the requester section role.
        if (sectionList.Any())
        {
            NewTicketObjectsViewModel viewModel = new NewTicketObjectsViewModel
            {
                ObjectId = paramHelperNew.ObjectIds.First(),
                SectionList = sectionList
            };
            cwWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.NewTicketObjectRelationSectionList, viewModel));
        }
        else if (!PersonPrincipal.CurrentPerson.IsOnlyRequester() || PersonRights.IsAnySectionRoleMember(PersonPrincipal.CurrentPersonId, PersonRights.SectionRoles.ROLE_REQUESTER))
        {
            cwWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.NewTicketObjectRelation));
        }

        if (ActivationHelper.IsSdActivated)
        {
            // Related templates need service desk activation and a manager or operator role in
            // some section.
            if (tPerson.IsAnySectionManager(PersonPrincipal.CurrentPersonId) || tPerson.IsAnySectionOperator(PersonPrincipal.CurrentPersonId))
            {
                cwWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.RelatedTemplatesToObject));
            }
        }

        // Linking a ticket is always offered. Removing links and opening tickets require at least
        // one related ticket.
        cwWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddObjectTicketRelation));
        if (paramHelperNew.TicketsCount > 0)
        {
            cwWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.RemoveObjectTicketRelation));
            if (paramHelperNew.TicketId != 0)
            {
                // A non-zero TicketId means one ticket is focused. Its short index group is built
                // with the total ticket count and marked as being shown within objects.
                TicketIndexHelper ticketIndexHelper = new TicketIndexHelper(paramHelperNew.TicketId, paramHelperNew.TicketsCount, isInObjects: true);
                CommandGroup commandGroup = _commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.TicketIndexShort, ticketIndexHelper, true);
                // The context menu flag is set after retrieval, overriding whatever the service
                // put on the group.
                commandGroup.ShowInContextMenu = true;
                cwWrapper.SecondSection.Groups.Add(commandGroup);
            }
            else
            {
                // With no focused ticket, the group for the whole ticket list is used instead.
                cwWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.TicketsIndexShort, true, true));
            }
        }

        // The Others section always ends with the short object index, labeled as this object even
        // when the detail belongs to a template.
        cwWrapper.OthersSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ObjectIndexShort, paramHelperNew, Localization.ThisObject, false));
        return cwWrapper;
    }

    private CommandsWrapper CommandsForObjectDetailDiary(object? detailHelper)
    {
        CommandsWrapper cwWrapper = new CommandsWrapper();
        ObjectDetailDiaryHelper paramHelperNew = detailHelper as ObjectDetailDiaryHelper;
        if (paramHelperNew == null)
        {
            // Same JSON fallback as the other object detail tabs, here into the diary helper.
            paramHelperNew = JsonConvert.DeserializeObject<ObjectDetailDiaryHelper>(detailHelper.ToString());
        }

        if (paramHelperNew.IsOnNewPage)
        {
            cwWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ObjectDetailShowTree, paramHelperNew.ObjectIds?.FirstOrDefault(), paramHelperNew.IsTemplate));
        }

        // Only AM admins and asset managers may add diary notes. The same roles gate editing
        // below.
        if (PersonPrincipal.CurrentPerson.IsAMAdmin() || PersonPrincipal.CurrentPerson.IsAssetManager())
        {
            cwWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.NewObjectDiaryNote));
        }

        // Opening attachments is role-independent and depends only on the helper's attachment
        // flag.
        if (paramHelperNew.HasAttachments)
        {
            cwWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.OpenObjectDiaryAttachments));
        }

        // The edit group needs either some deletable note, or exactly one editable note when
        // exactly one item is selected. For example, 0 deletable, 1 editable and 2 items gives no
        // edit group.
        if (paramHelperNew.DeletableCount > 0 || (paramHelperNew.EditableCount == 1 && paramHelperNew.ItemsCount == 1))
        {
            if (PersonPrincipal.CurrentPerson.IsAMAdmin() || PersonPrincipal.CurrentPerson.IsAssetManager())
            {
                // The edit group goes into ThirdSection, unlike the other commands on this tab.
                cwWrapper.ThirdSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.EditObjectDiaryNote, paramHelperNew));
            }
        }

        // The label follows IsTemplate, so template diaries show the template caption.
        string htmlHelperName = (paramHelperNew.IsTemplate ? Localization.ThisTemplate : Localization.ThisObject);
        cwWrapper.OthersSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ObjectIndexShort, paramHelperNew, htmlHelperName, false));
        return cwWrapper;
    }

    private CommandsWrapper CommandsForLinkDiagramIndex()
    {
        CommandsWrapper commandsWrapper = new CommandsWrapper();
        // Without a selection the diary page offers only saving as an image.
        commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SaveAsImage));
        return commandsWrapper;
    }

    private CommandsWrapper CommandsForLinkDiagramObjectSelected(object objectId)
    {
        CommandsWrapper commandsWrapper = new CommandsWrapper();
        commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SaveAsImage));
        // The object-selected group is added below only when it holds commands, so an empty group
        // never reaches the section.
        CommandGroup commandGroup = _commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.LinkDiagramObjectSelected, false);
        if (commandGroup.Commands.Any())
        {
            commandsWrapper.SecondSection.Groups.Add(commandGroup);
        }

        return commandsWrapper;
    }

    private CommandsWrapper CommandsForLinkDiagramEdgeSelected(object edgeId)
    {
        CommandsWrapper commandsWrapper = new CommandsWrapper();
        commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SaveAsImage));
        // The edge id is forwarded to the service. The group is dropped when it returns no
        // commands.
        CommandGroup commandGroup = _commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.LinkDiagramEdgeSelected, edgeId, false);
        if (commandGroup.Commands.Any())
        {
            commandsWrapper.SecondSection.Groups.Add(commandGroup);
        }

        return commandsWrapper;
    }

    private CommandsWrapper CommandsForObjectsTreeIndex(object? detailHelper)
    {
        CommandsWrapper cwWrapper = new CommandsWrapper();
        ObjectDetailPropertiesHelper paramHelperNew = detailHelper as ObjectDetailPropertiesHelper;
        if (paramHelperNew == null)
        {
            // The JSON fallback can yield null, for example for the text "null". The branch below
            // is then skipped and only the Others groups are built.
            paramHelperNew = JsonConvert.DeserializeObject<ObjectDetailPropertiesHelper>(detailHelper.ToString());
        }

        if (paramHelperNew != null)
        {
            // A first class id of 2 sets this flag, which blocks copying. An empty list gives 0
            // and leaves copying allowed.
            bool isBindingClassCategory = paramHelperNew.ClassIds.FirstOrDefault() == 2;
            // Multiple selection shows only bulk actions. Create, copy, import/export and the
            // context menu group are then left out.
            if (paramHelperNew.MultipleSelection)
            {
                cwWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ObjectsIndexBulkActions, paramHelperNew));
            }
            else
            {
                // Creation is allowed for AM admins, or for asset managers holding the create-new
                // right on the first object id.
                if (PersonPrincipal.CurrentPerson.IsAMAdmin() || (PersonPrincipal.CurrentPerson.IsAssetManager() && ObjectRight.CheckForUser(PersonPrincipal.CurrentPersonId, paramHelperNew.ObjectIds.FirstOrDefault(), Mimerex.API.AM.Model.ObjectRight.Right.APARIGHT_CREATENEW)))
                {
                    if (paramHelperNew.IsTemplate)
                    {
                        cwWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.CreateTemplate));
                    }
                    else
                    {
                        cwWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.CreateObject));
                    }
                }

                // Copying needs the node creation permission, at least one object id and a
                // category other than the binding class.
                if (PersonPrincipal.CurrentPerson.CanCreateAnyNode() && paramHelperNew.ObjectIds.Any() && !isBindingClassCategory)
                {
                    CommandGroup copyObjectsGroup = _commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.CopyObject, paramHelperNew);
                    cwWrapper.SecondSection.Groups.Add(copyObjectsGroup);
                }

                if (paramHelperNew.IsTemplate)
                {
                    // Template import/export is offered only when template mode is on.
                    cwWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ImportExportObjectTemplatesGroup, paramHelperNew));
                }

                // For single selection the object index group goes into the context menu section,
                // not the Others section.
                cwWrapper.ContextMenuSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ObjectIndex, paramHelperNew));
            }
        }

        // The display type switch is always present, even when no helper could be read.
        cwWrapper.OthersSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ObjectsDisplayType, true));
        // Navigation commands are shown when no helper could be read and for non-template views.
        if (paramHelperNew == null || !paramHelperNew.IsTemplate)
        {
            cwWrapper.OthersSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ObjectsNavigationCommands));
        }

        return cwWrapper;
    }
}
