/*
 * Builds the command groups (sets of menu buttons) for ticket acts, diary entries, node security
 * rights, objects, detect profiles, workloads, periodic alerts, and the display-type and act-kind
 * choosers. Each method creates a fresh group and fills it with commands. A command either routes
 * to a controller action with route values or runs a client-side onclick script. Ticket and diary
 * lists come from the shared _commandService, and entries whose Action is "FILLER" are dropped.
 * ActFromDiary is the only involved path: it parses JSON diary parameters, picks the act type,
 * loads the act model, then assembles reply, diary, read-state and delete commands from it.
 */
using Mimerex.API.Utils;
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.PeriodicAlerts;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using static Mimerex.WebApp.Models.Commands.Command;

namespace Mimerex.WebApp.Service.Common.Commands
{
  public partial class CommandGroupService : ICommandGroupService
  {


    #region Ticket
    /// <summary>
    /// param1 must be a TicketDetailsModel: with any other type the as-cast gives null and reading
    /// sHdTicketMessageTag throws. param2 is only passed on to the command service.
    /// </summary>
    public CommandGroup TicketIndexGroupAct(object param1, object param2)
    {
      TicketDetailsModel models = param1 as TicketDetailsModel;
      Command command = new Command(models.sHdTicketMessageTag, new CommandIcon(null, "slide_text_20_regular"));
      // The rollable group's heading command shows the ticket's message tag as its text; the
      // actual entries are assigned below.
      CommandGroup commandGroup = new CommandGroup(CommandGroupType.Rollable, command);
      // The service's list is copied, and entries whose Action is exactly "FILLER" are removed;
      // the comparison is ordinal and case-sensitive.
      commandGroup.Commands = _commandService.GetCommandFor(CommandsFor.TicketActIndex, param1, param2).ToList().Where(coms => coms.Action != "FILLER").ToList();
      return commandGroup;
    }
    #endregion Ticket



    #region Act
    /// <summary>
    /// param1.ToString() must yield JSON that deserializes to DiaryParams. The result always holds
    /// the selected act's commands, while edit, read-state and delete commands appear only for a
    /// plain act row.
    /// </summary>
    public CommandGroup ActFromDiary(object param1)
    {
      Command activeCommand = null;
      CommandGroup commandGroup = new CommandGroup(true);
      List<Command> commands = new List<Command>();
      List<Command> AddtionCommands = new List<Command>();
      var diaryParams = (DiaryParams)JsonConvert.DeserializeObject(param1.ToString(), typeof(DiaryParams));
      int actId = 0;

      // Edit opens the act in a popup and is offered only when the row carries actId.
      if (diaryParams.actId != null)
      {
        commands.Add(new Command(Localization.Edit, "Edit", "Act", new { id = diaryParams.actId.Value, popup = true }, new CommandIcon(null, "edit_20_regular"), true, true, false, false, false));
        // The read/unread toggle appears only when personId differs from personCreateId. The row's
        // CSS class decides which way it goes: a row containing "grid-ticket-unread" gets Mark as
        // read, any other row gets Mark as unread.
        if (!diaryParams.personId.Equals(diaryParams.personCreateId))
        {
          if (diaryParams.rowClass.ContainsIgnoreCase("grid-ticket-unread"))
            commands.Add(new Command(Localization.MarkAsRead, "", "", null, "", "onclick=markAsRead();", new CommandIcon(null, "mail_read_20_regular"), false, false, false, false));
          else
            commands.Add(new Command(Localization.MarkAsUnRead, "", "", null, "", "onclick=markAsUnRead();", new CommandIcon(null, "mail_20_regular"), false, false, false, false));
        }
      }

      // The chain below takes the first non-null id in a fixed priority: act, approval, approval
      // item, ticket change, SLA alert, relation, ticket node, ticket task. For example,
      // approvalItemId 5 with ticketChangeId 7 gives actId 5 and type ApprovalItem. With none set,
      // actId stays 0 and the type stays Act.
      ActDetailModel.ActType type = ActDetailModel.ActType.Act;

      if (diaryParams.actId != null)
      {
        actId = (int)diaryParams.actId;
      }
      else if (diaryParams.approvalId != null)
      {
        actId = (int)diaryParams.approvalId;
        type = ActDetailModel.ActType.Approval;
      }
      else if (diaryParams.approvalItemId != null)
      {
        actId = (int)diaryParams.approvalItemId;
        type = ActDetailModel.ActType.ApprovalItem;
      }
      else if (diaryParams.ticketChangeId != null)
      {
        actId = (int)diaryParams.ticketChangeId;
        type = ActDetailModel.ActType.TicketChange;
      }
      else if (diaryParams.slaAlertId != null)
      {
        actId = (int)diaryParams.slaAlertId;
        type = ActDetailModel.ActType.SlaAlert;
      }
      else if (diaryParams.relationId != null)
      {
        actId = (int)diaryParams.relationId;
        if (diaryParams.relationRemoved)
        {
          type = ActDetailModel.ActType.RelationRemoved;
        }
        else
        {
          type = ActDetailModel.ActType.RelationCreated;
        }
      }
      else if (diaryParams.ticketNodeId != null)
      {
        actId = (int)diaryParams.ticketNodeId;
        if (diaryParams.ticketNodeRemoved)
        {
          type = ActDetailModel.ActType.TicketNodeRemoved;
        }
        else
        {
          type = ActDetailModel.ActType.TicketNodeCreated;
        }
      }
      else if (diaryParams.ticketTaskId != null)
      {
        // Removed outranks completed, so a task flagged as both removed and completed is loaded as
        // TicketTaskRemoved.
        actId = (int)diaryParams.ticketTaskId;
        if (diaryParams.ticketTaskRemoved)
        {
          type = ActDetailModel.ActType.TicketTaskRemoved;
        }
        else if (diaryParams.ticketTaskCompleted)
        {
          type = ActDetailModel.ActType.TicketTaskCompleted;
        }
        else
        {
          type = ActDetailModel.ActType.TicketTaskCreated;
        }
      }

      // ticketId must be present: .Value on a null ticketId throws InvalidOperationException.
      var model = ActDetailModel.LoadAct(actId, type, diaryParams.ticketId.Value);

      // Users who are only requesters get the ReplyMessage sending mode, while everyone else gets
      // ReplyToAll.
      var isOnlyPersonRequester = PersonPrincipal.CurrentPerson.IsOnlyRequester();

      // For kinds other than 9 and 11, a reply is offered whenever the model has an act id. Kind 9
      // gets a reply only for non-requesters and only for operation 2, 9 or 10, and kind 11 never
      // gets one here.
      if (model.liActKindId != 9 && model.liActKindId != 11)
      {
        if (model.iActId != null)
        {
          if (!isOnlyPersonRequester)
            activeCommand = new Command(Localization.Reply, "New", "Act", new { iReplyActId = model.iActId, iActKindId = Mimerex.API.Common.Model.Database.tActKind.ActKind.Email, sendingMode = ActNewModel.SendingModes.ReplyToAll, popup = true }, new CommandIcon(null, "arrow_reply_20_regular"), true, true, false, false, false);
          else
            activeCommand = new Command(Localization.Reply, "New", "Act", new { iReplyActId = model.iActId, iActKindId = Mimerex.API.Common.Model.Database.tActKind.ActKind.Email, sendingMode = ActNewModel.SendingModes.ReplyMessage, popup = true }, new CommandIcon(null, "arrow_reply_20_regular"), true, true, false, false, false);
        }
      }
      else
      {
        if (!isOnlyPersonRequester)
        {

          // The nested parentheses form a plain OR, so ActOperationId 2, 9 and 10 all qualify.
          if (model.liActKindId == 9 && (model.ActOperationId == 2 || (model.ActOperationId == 9 || model.ActOperationId == 10)))
            activeCommand = new Command(Localization.Reply, "New", "Act", new { iReplyActId = model.iActId, iActKindId = Mimerex.API.Common.Model.Database.tActKind.ActKind.Email, sendingMode = ActNewModel.SendingModes.ReplyToAll, popup = true }, new CommandIcon(null, "arrow_reply_20_regular"), true, true, false, false, false);

        }
      }
      commandGroup.OpenInPopup = true;
      // activeCommand may still be null here, so it is added only when set. The rollable group
      // then leads with the first diary command when there is no reply.
      if (activeCommand != null)
        AddtionCommands.Add(activeCommand);
      // Diary commands from the service are appended after the reply, so the reply, when present,
      // is always the first entry.
      AddtionCommands.AddRange(_commandService.GetCommandFor(CommandsFor.ActDiary, model, null).ToList().Where(coms => coms.Action != "FILLER").ToList());
      // A non-empty list becomes one rollable-and-clickable command labelled Reply. Its first
      // entry is the default click and supplies both the icon and the visible text. Without a
      // reply, the first diary command takes that role.
      if (AddtionCommands.FirstOrDefault() != null)
      {
        commands.Add(new RollableAndClickableCommand(Localization.Reply, AddtionCommands.First().Icon, AddtionCommands, AddtionCommands.First(), AddtionCommands.First().Text));
      }
      else if (activeCommand != null)
      {
        commands.Add(activeCommand);
      }
      // Removal is offered only for plain acts whose DeleteActModel grants the right to delete,
      // and it calls deleteAct with deleteSucceededCallback.
      if (diaryParams.actId != null)
      {
        var deleteActModel = new DeleteActModel((int)diaryParams.actId);
        if (deleteActModel.HasRightToDelete())
        {
          commands.Add(new Command(Localization.RemoveAct, "", "", null, "", $"onclick=deleteAct({diaryParams.actId},deleteSucceededCallback,true);", new CommandIcon(null, "delete_20_regular"), false, false, false, false));
          // The delete command is always added last, so the visible count excludes exactly it. For
          // example, Edit, Mark as read, the Reply roll and Delete give a count of 4 and 3
          // visible.
          commandGroup.VisibleCommandsCount = commands.Count - 1;
        }
      }


      // Assigned last, after every add, so the group receives the complete list, including delete.
      commandGroup.Commands = commands.ToList();

      return commandGroup;
    }
    #endregion Act



    #region ObjectNodeRight
    /// <summary>
    /// Node security right buttons carry no route; they only call nodeSecurityHelper functions in
    /// the page script, which acts on whatever right is current there.
    /// </summary>
    public CommandGroup AddNodeSecurityRight()
    {
      CommandGroup commandGroup = new CommandGroup();
      commandGroup.Commands.Add(new Command(Localization.Add, "", "", null, "", "onclick=nodeSecurityHelper.addRight();", new CommandIcon(null, "add_circle_20_regular"), false, false, false, false));
      return commandGroup;
    }
    public CommandGroup EditNodeSecurityRight()
    {
      CommandGroup commandGroup = new CommandGroup(true);
      commandGroup.Commands.Add(new Command(Localization.Edit, "", "", null, "", "onclick=nodeSecurityHelper.editRight();", new CommandIcon(null, "edit_20_regular"), false, false, false, false));
      return commandGroup;
    }
    public CommandGroup DeleteNodeSecurityRight()
    {
      CommandGroup commandGroup = new CommandGroup(true);
      commandGroup.Commands.Add(new Command(Localization.Remove2, "", "", null, "", "onclick=nodeSecurityHelper.deleteRight();", new CommandIcon(null, "delete_20_regular"), false, false, false, false));
      return commandGroup;
    }
    #endregion ObjecNodeRight

    #region Object
    public CommandGroup AddObjectGroup()
    {
      CommandGroup commandGroup = new CommandGroup();
      // The trailing return(false) in the onclick stops the browser's default handling of the
      // click after addObject runs.
      commandGroup.Commands.Add(new Command(Localization.AddLink, "", "", null, "", "onclick=addObject();return(false);", new CommandIcon(null, "link_20_regular"), false, false, false, false));
      return commandGroup;
    }
    #endregion Object




    #region DetectProfile
    public CommandGroup NewDetectProfileGroup()
    {
      CommandGroup commandGroup = new CommandGroup();
      // This routes to DetectProfile/Create with no route values, because a new profile has no id
      // yet.
      commandGroup.Commands.Add(new Command(Localization.NewProfile, "Create", "DetectProfile", null, new CommandIcon(null, "add_circle_20_regular"), true, true, false, false, false));
      return commandGroup;
    }
    public CommandGroup EditAndDeleteDetectProfileGroup(object param1)
    {
      CommandGroup commandGroup = new CommandGroup(true);
      // The profile id comes from param1 through GetIntFromObject and is used both for the Edit
      // route and for the default-profile check.
      int iDetectProfileId = GetIntFromObject(param1);
      commandGroup.Commands.Add(new Command(Localization.Edit, "Edit", "DetectProfile", new { id = iDetectProfileId }, new CommandIcon(null, "edit_20_regular"), true, true, false, false, false));
      // Edit is always present, but Delete is added only for a non-default profile, so the default
      // profile cannot be removed from this menu.
      if (!DetectProfile.IsDefaultProfile(iDetectProfileId))
        commandGroup.Commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=deleteDetectProfile();", new CommandIcon(null, "delete_20_regular"), false, false, false, false));
      return commandGroup;
    }
    #endregion DetectProfile


    #region WorkLoad
    public CommandGroup AddWorkLoadGroup()
    {
      CommandGroup commandGroup = new CommandGroup();
      commandGroup.Commands.Add(new Command(Localization.AddWorkLoad, "", "", null, "", "onclick=workLoadsHelper.addWorkLoad();", new CommandIcon(null, "add_circle_20_regular"), false, false, false, false));
      return commandGroup;
    }
    /// <summary>
    /// Edit and delete both act on the workload selected in the page; workLoadsHelper resolves
    /// which one, since no id is passed.
    /// </summary>
    public CommandGroup EditAndDeleteWorkLoadGroup()
    {
      CommandGroup commandGroup = new CommandGroup(true);
      commandGroup.Commands.Add(new Command(Localization.Edit, "", "", null, "", "onclick=workLoadsHelper.editWorkLoad();", new CommandIcon(null, "edit_20_regular"), false, false, false, false));
      commandGroup.Commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=workLoadsHelper.deleteWorkLoad();", new CommandIcon(null, "delete_20_regular"), false, false, false, false));
      return commandGroup;
    }
    #endregion WorkLoad




    #region PeriodicAlert
    /// <summary>
    /// A single rollable command holds the create options, and its default click is the first one,
    /// a plain new periodic alert. The other options pass an "example" route value to Create. The
    /// license option appears only when the asset lifecycle module is activated, so the list has
    /// three or four entries.
    /// </summary>
    public CommandGroup CreatePeriodicAlertGroup()
    {
      CommandGroup commandGroup = new CommandGroup();
      List<Command> commands = new List<Command>();

      commands.Add(new Command(Localization.NewPeriodicAlert, "Create", "PeriodicAlert", null));
      commands.Add(new Command(Localization.NewDevicesWarrantyExpiration, "Create", "PeriodicAlert", new { example = "DeviceWarantyExample" }));
      if (API.Common.Activation.IsModuleActivated(ModuleInfo.ModuleId.ActivationAssetLifecycleM))
      {
        commands.Add(new Command(Localization.NewSoftwareLicensesValidityExpiration, "Create", "PeriodicAlert", new { example = "LicenseValidityExample" }));

      }
      commands.Add(new Command(Localization.NewConfigurationAndOperationIssues, "Create", "PeriodicAlert", new { example = "ConfigurationAndOperationIssuesExample" }));

      commandGroup.Commands.Add(new RollableAndClickableCommand(Localization.NewPeriodicAlert, new CommandIcon(null, "add_circle_20_regular"), commands, commands.First(), Localization.NewPeriodicAlert, null, null));
      return commandGroup;
    }

    /// <summary>
    /// param1 is the alert id, and param2 must be a boxed bool or the cast throws. Only a positive
    /// id together with status true gets the single-alert scripts with the id inlined. For example,
    /// id 12 with status true gives deletePeriodicAlert(12), while id 12 with status false gives
    /// deletePeriodicAlerts().
    /// </summary>
    public CommandGroup EditDeleteAndAllowOrForbidPeriodicAlertGroup(object param1, object param2)
    {
      CommandGroup commandGroup = new CommandGroup(true);
      int iPeriodicAlertId = GetIntFromObject(param1);
      bool status = (bool)param2;

      string deleteFunction = iPeriodicAlertId > 0 && status ? $"onclick=deletePeriodicAlert({iPeriodicAlertId});" : "onclick=deletePeriodicAlerts();";
      string allowFunction = iPeriodicAlertId > 0 && status ? $"onclick=allowPeriodicAlert({iPeriodicAlertId});" : "onclick=allowPeriodicAlerts();";
      string forbidFunction = iPeriodicAlertId > 0 && status ? $"onclick=forbidPeriodicAlert({iPeriodicAlertId});" : "onclick=forbidPeriodicAlerts();";
      List<Command> commands = new List<Command>();
      // Edit needs a real alert, so it is skipped for zero or negative ids; Delete is always
      // added.
      if (iPeriodicAlertId > 0)
      {
        commands.Add(new Command(Localization.Edit, "Edit", "PeriodicAlert", new { id = iPeriodicAlertId }, new CommandIcon(null, "edit_20_regular"), true, true, false, false, false));
      }
      commands.Add(new Command(Localization.Delete2, "", "", null, "", deleteFunction, new CommandIcon(null, "delete_20_regular"), false, false, false, false));


      bool allowVisible = false;
      bool forbidVisible = false;

      // The lookup runs even for non-positive ids. A missing alert or a null IsEnabled counts as
      // disabled through GetValueOrDefault(false).
      var periodic = PeriodicAlert.GetById(iPeriodicAlertId);
      bool? enabled = periodic?.IsEnabled;
      // A negative id shows both Enable and Disable. A non-negative id of an enabled alert shows
      // only Disable. A non-negative id whose alert is disabled or not found shows only Enable.
      if (iPeriodicAlertId < 0 || !enabled.GetValueOrDefault(false))
      {
        allowVisible = true;
      }
      forbidVisible = !allowVisible || (iPeriodicAlertId < 0) ? true : false;
      if (allowVisible)
      {
        commands.Add(new Command(Localization.Enable, "", "", null, "", allowFunction, new CommandIcon(null, "checkmark_circle_20_regular"), false, false, false, false));
      }
      if (forbidVisible)
      {
        commands.Add(new Command(Localization.Disable, "", "", null, "", forbidFunction, new CommandIcon(null, "prohibited_20_regular"), false, false, false, false));
      }


      commandGroup.Commands = commands.ToList();
      return commandGroup;
    }
    #endregion PeriodicAlert



    #region Other

    /// <summary>
    /// selectTreeObject must not be null, since ToString is called on it. Text parsing as true
    /// selects Tree, and anything else, including unparsable text, selects Table.
    /// </summary>
    public CommandGroup ObjectsDisplayTypeGroup(object selectTreeObject)
    {
      CommandChooserGroup commandGroup = new CommandChooserGroup("display-type-chooser-command", string.Empty, string.Empty,
        new CommandIcon(null, "shape_subtract_20_regular"));

      bool.TryParse(selectTreeObject.ToString(), out bool isTree);

      commandGroup.Commands.Add(new CommandOption(Resources.Localization.Tree, null, "onclick=objectCommands.objectCommands('showTreeOrGrid',true);", isTree, true));
      commandGroup.Commands.Add(new CommandOption(Resources.Localization.Table, null, "onclick=objectCommands.objectCommands('showTreeOrGrid',false);", !isTree, true));

      // Exactly one of the two options is selected, so the chooser's variable text always becomes
      // Tree or Table here.
      if (commandGroup.Commands.Any(x => ((CommandOption)x).Selected)) commandGroup.VariableText = commandGroup.Commands.FirstOrDefault(x => ((CommandOption)x).Selected).Text;

      return commandGroup;
    }


    /// <summary>
    /// helper must be an ActNewHelper. Its SelectedActKindId is cast to the ActKind enum, and each
    /// option is marked selected when its kind equals that value.
    /// </summary>
    public CommandGroup ActKindChooserGroup(object helper)
    {
      ActNewHelper newHelper = (ActNewHelper)helper;
      var actKindId = (Mimerex.API.Common.Model.Database.tActKind.ActKind)newHelper.SelectedActKindId;
      CommandChooserGroup commandGroup = new CommandChooserGroup("act-kind-chooser-command", string.Empty, string.Empty,
        new CommandIcon(null, "chat_mail_20_regular"));
      commandGroup.Commands.Add(new CommandOption(Resources.Localization.Note, new CommandIcon(null, "note_20_regular", "collapsed-command-fabric__green"), $"$('.act-action').newact('changeActKind',{8});", actKindId == Mimerex.API.Common.Model.Database.tActKind.ActKind.Note, true));
      // Bulk actions offer only Note and Message, with Message always last; the other kinds are
      // listed only for single acts.
      if (!newHelper.BulkAction)
      {
        commandGroup.Commands.Add(new CommandOption(Resources.Localization.Meeting, new CommandIcon(null, "drink_coffee_20_regular", "collapsed-command-fabric__red"), $"$('.act-action').newact('changeActKind',{3});", actKindId == Mimerex.API.Common.Model.Database.tActKind.ActKind.Meeting, true));
        commandGroup.Commands.Add(new CommandOption(Resources.Localization.PhoneCall, new CommandIcon(null, "call_20_regular", "collapsed-command-fabric__blue"), $"$('.act-action').newact('changeActKind',{2});", actKindId == Mimerex.API.Common.Model.Database.tActKind.ActKind.PhoneCall, true));
        commandGroup.Commands.Add(new CommandOption(Resources.Localization.Letter, new CommandIcon(null, "mail_edit_20_regular", "collapsed-command-fabric__yellow"), $"$('.act-action').newact('changeActKind',{4});", actKindId == Mimerex.API.Common.Model.Database.tActKind.ActKind.Letter, true));
        commandGroup.Commands.Add(new CommandOption(Resources.Localization.VoiceMessage, new CommandIcon(null, "mic_20_regular", "collapsed-command-fabric"), $"$('.act-action').newact('changeActKind',{5});", actKindId == Mimerex.API.Common.Model.Database.tActKind.ActKind.VoiceMessage, true));
        commandGroup.Commands.Add(new CommandOption(Resources.Localization.WrittenMessage, new CommandIcon(null, "calligraphy_pen_20_regular", "collapsed-command-fabric"), $"$('.act-action').newact('changeActKind',{6});", actKindId == Mimerex.API.Common.Model.Database.tActKind.ActKind.PaperNote, true));
        commandGroup.Commands.Add(new CommandOption(Resources.Localization.Other, new CommandIcon(null, "chat_20_regular", "collapsed-command-fabric__blue"), $"$('.act-action').newact('changeActKind',{10});", actKindId == Mimerex.API.Common.Model.Database.tActKind.ActKind.Other, true));
      }
      commandGroup.Commands.Add(new CommandOption(Resources.Localization.Message, new CommandIcon(null, "mail_20_regular", "collapsed-command-fabric"), $"$('.act-action').newact('changeActKind',{1});", actKindId == Mimerex.API.Common.Model.Database.tActKind.ActKind.Email, true));

      // If the selected kind is not among the offered options, for instance Meeting during a bulk
      // action, no option is selected and the variable text is not set.
      if (commandGroup.Commands.Any(x => ((CommandOption)x).Selected)) commandGroup.VariableText = commandGroup.Commands.FirstOrDefault(x => ((CommandOption)x).Selected).Text;
      return commandGroup;
    }
    #endregion Other
  }
}
