/*
 * Builds the command groups that view templates request by method name: the toolbars and menus for
 * news, knowledge articles, attendance and overtime, people and signatures, ticket templates, acts
 * and object indexes. Each method creates a new CommandGroup, fills it with Command entries that
 * either point to a controller route or run a page script through an onclick attribute, and
 * returns it. Which entries appear depends on the arguments, the current person's rights, module
 * activation and database settings. Several groups come from _commandService.GetCommandFor, and
 * some set VisibleCommandsCount so that the commands past that count fall into the collapsed part.
 * The methods share no state besides _commandService and can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Resources;
using Newtonsoft.Json;
using System.Web;

namespace Mimerex.WebApp.Service.Common.Commands
{
    /// <summary>
    /// třída, ve které jsou definovány všechny skupiny příkazů (kterou se generují <see cref="CommandGroup"/> 
    /// volanou ze šablony Common.Commands.Edit. 
    /// Název této třídy udává na co je v content-temlplate přístup a jedna metoda odpovída jedné touple (název "view" udaný v šabloně).
    /// Skupiny příkazů se sestavují na základě parametru (<see cref="object"/> param) a práva (volání metod v této třídě jsou kontrolovány, 
    /// do šablon se izolují pouze konkrétní skupiny Touple a další zabezpečení p totom neexistuje! 
    /// Pokud se do jedné skupiny touple importují další pod skupiny práv (done in <see cref="ActDetailModel.GetActCommandGroup()"/>) je na tom potřeba stavět. 
    /// <example>
    /// Ukázka definice nového příkazu:
    /// <code>
    /// <![CDATA[ 
    /// public CommandGroup EditAndScheduleAndRemoveTicketTemplateGroup(object param1, object param2)
    /// {
    ///     CommandGroup commands = new CommandGroup(true);
    ///     string v = param2.ToString();
    ///
    /// commands.Commands.Add(new Command(Localization.Edit, Command.ControllerNames.TicketTemplate.Edit,
    ///         new { id = Command.GetIntFromObject(param1) }, new CommandIcon(null, "edit_20_regular"), true, true));
    ///     commands.Commands.Add(new Command(Localization.Schedule, Command.ControllerNames.TicketTemplate.Schedule,
    ///         new { id = Command.GetIntFromObject(param1) }, new CommandIcon(null, "clock_20_regular"), true, true));
    /// commands.Commands.Add(new Command(Localization.Delete2, "", "", null, "",
    ///         $"onclick=removeTemplates();", new CommandIcon(null, "delete_20_regular")));
    ///     if (v != "")
    ///         commands.Commands.Add(new Command(Localization.RestoreRemoved, "", "", null, "",
    ///             $"onclick=restoreTemplates();", new CommandIcon(null, "delete_off_20_regular")));
    ///     return commands;
    /// }
    /// ]]></code>
    ///</example>
    /// </summary>
    public partial class CommandGroupService : ICommandGroupService
    {
        /// <summary>
        /// Both arguments go unchanged to the command service under the EditAndDelete selector, and
        /// ToList turns the returned sequence into the group's own list.
        /// </summary>
        public CommandGroup EditAndDeleteGroup(object param1, object param2)
        {
            CommandGroup comms = new CommandGroup(true)
            {
                Commands = _commandService.GetCommandFor(Command.CommandsFor.EditAndDelete, param1, param2).ToList()
            };
            return comms;
        }

        public CommandGroup EditAndSendAndHideAndTranslateGroup(object param1)
        {
            CommandGroup comms = new CommandGroup() {
                Commands = _commandService.GetCommandFor(Command.CommandsFor.EditAndSendAndHideAndTranslate, param1).ToList()
            };

            // The direct cast requires a NewsHelper, and any other type throws
            // InvalidCastException. The same object has already been passed to the command service
            // above.
            var news = (NewsHelper) param1;
            if (news.ShowTranslate)
            {
                // When translation is shown, the last command is left out of the visible count and
                // moves to the collapsed part. For example, four commands give a visible count of
                // three.
                comms.VisibleCommandsCount = comms.Commands.Count - 1;
            }

            return comms;
        }

        /// <summary>
        /// bude přítomna i za předpokladu, že uživatel by činnost SharePointu neměl mít, protože by jeho
        /// funkčnost neuměl řádně activovat (SharePoint je rezidentní v module Knowledge) -> 
        /// </summary>
        /// <remarks>
        /// jiná možnost je samozřejmě si jej předat
        /// </remarks>
        public CommandGroup NewKnowledgeGroup(object param1)
        {
            CommandGroup comms = new CommandGroup();
            comms.Commands.Add(new Command(Localization.NewKnowledge, Command.ControllerNames.Knowledge.New,
                icon: new CommandIcon(null, "add_circle_20_regular")));

            // The SharePoint entry needs three things together: a boxed true as the argument, the
            // Knowledge module activated, and the SharePoint setting enabled. Any other argument
            // value or type, including null, skips it, even for a person who lacks the SharePoint
            // right, as the summary explains.
            if (param1 is bool && ((bool)param1) && Activation.IsModuleActivated(Global.ModuleInfo.ModuleId.Knowledge) && 
                DbProperty.KnowledgeBase_Sharepoint_Enabled)
            {
                var spPath = DbProperty.KnowledgeBase_Sharepoint_Path;
                // An empty or missing path adds nothing, so the group keeps only the New Knowledge
                // command.
                if (!string.IsNullOrEmpty(spPath))
                {
                    // The configured path is passed in the place where the other commands pass a
                    // controller route.
                    comms.Commands.Add(new Command(Localization.SharePoint, spPath, icon: new CommandIcon(null, "book_open_globe_20_regular")));
                }
            }

            return comms;
        }

        public CommandGroup NewNewsPostGroup()
        {
            CommandGroup comms = new CommandGroup();
            comms.Commands.Add(new Command(Localization.NewNewsPost, Command.ControllerNames.News.New,
                null, new CommandIcon(null, "add_circle_20_regular"), true));

            return comms;
        }

        public CommandGroup AttachmentGroup()
        {
            CommandGroup comms = new CommandGroup();
            // A person with no tenant id is checked as tenant 0. With the feature enabled, the
            // single attach button becomes a rollable command with two sub-entries.
            if (MSEntraTenant.IsFeatureEnabled(MSEntraTenant.Feature.InsertFileLink, PersonPrincipal.CurrentPerson.AzureAdTenantId ?? 0))
            {
                // Both sub-entries click hidden page elements through jQuery. One goes to the
                // cloud-link control and the other to the file input inside .fileinput-button.
                // Both keep their icon when collapsed.
                var rollList = new List<Command>
                {
                    new Command(Localization.InsertLinkToCloudFile, icon: new CommandIcon(null, "cloud_20_regular", iconClass: "collapsed-command-fabric"),
                            htmlExtraProperties: "onclick=$('.insert-link-command').click();") { ShowIconInCollapsedState = true },
                    new Command(Localization.BrowseThisComputer, icon: new CommandIcon(null, "arrow_upload_20_regular", iconClass: "collapsed-command-fabric"),
                                htmlExtraProperties: "onclick=$('.fileinput-button').children('input').click();") { ShowIconInCollapsedState = true }
                };
                comms.Commands.Add(new RollableCommand(Localization.Attachment, icon: new CommandIcon(null, "attach_20_regular"), commands: rollList));
            }
            else
            {
                // Without the feature, only local upload is offered, using the same onclick as the
                // second rollable sub-entry.
                comms.Commands.Add(new Command(Localization.Attachment, htmlExtraProperties: "onclick=$('.fileinput-button').children('input').click();", icon: new CommandIcon(null, "attach_20_regular")));
            }

            return comms;
        }

        public CommandGroup AttendanceInsertWorkAndTimeOffGroup(object param)
        {
            CommandGroup comms = new CommandGroup(true);
            // An AttendanceModel supplies its personId. Any other argument is converted with
            // GetIntFromObject.
            int personId = param is AttendanceModel model ? model.personId : Command.GetIntFromObject(param);

            // The three rights checks are independent, so the group holds zero to three commands,
            // always in this order. Only the working-hours entry navigates; the other two call
            // page scripts.
            if (AttendanceModel.CanInsertWork(personId))
                comms.Commands.Add(new Command(Localization.InsertWork, htmlExtraProperties: "onclick=insertWork();", icon: new CommandIcon(null, "add_circle_20_regular")));

            if (AttendanceModel.CanInsertTimeOff(personId))
                comms.Commands.Add(new Command(Localization.InsertTimeOff, htmlExtraProperties: "onclick=insertDayOff();", icon: new CommandIcon(null, "add_circle_20_regular")));

            if (AttendanceModel.CanInsertWorkingHours(personId))
                comms.Commands.Add(new Command(Localization.WorkLoads, Command.ControllerNames.WorkLoads.Index, new { id = personId}, new CommandIcon(null, "edit_20_regular"), true, true));

            return comms;
        }

        public CommandGroup AttendanceDisposedOvertimesGroup(object param)
        {
            CommandGroup comms = new CommandGroup();

            // The pattern match means an argument that is not an AttendanceModel, including null,
            // yields an empty group. The route takes the person, month and year from the model.
            if (param is AttendanceModel model && model.CanSeeOvertimeDisposal())
                comms.Commands.Add(new Command(Localization.OvertimeCorrection, Command.ControllerNames.Attendance.OvertimeDisposal, new { personId = model.personId, month = model.month, year = model.year }, new CommandIcon(null, "text_bullet_list_square_clock_20_regular")));

            return comms;
        }

        public CommandGroup AddToServicesGroup()
        {
            CommandGroup comms = new CommandGroup();

            // Returning false from the inline handler stops the browser's default click action
            // after GetKnowledgeSections runs.
            comms.Commands.Add(new Command(Localization.AssignToServices, htmlExtraProperties: "onclick=GetKnowledgeSections();return false;", icon: new CommandIcon(null, "column_arrow_right_20_regular")));

            return comms;
        }

        public CommandGroup AddOvertimeGroup()
        {
            CommandGroup comms = new CommandGroup();

            // The single Add command only calls the page's addOvertime script and passes no data.
            comms.Commands.Add(new Command(Localization.Add, htmlExtraProperties: "onclick=addOvertime();", icon: new CommandIcon(null, "add_circle_20_regular")));

            return comms;
        }

        public CommandGroup EditOrRemoveOvertimeGroup()
        {
            CommandGroup comms = new CommandGroup(true);

            // Neither handler receives an id, so the page scripts work on whatever overtime record
            // the page has in focus.
            comms.Commands.Add(new Command(Localization.Edit, htmlExtraProperties: "onclick=editOvertime();", icon: new CommandIcon(null, "edit_20_regular")));
            comms.Commands.Add(new Command(Localization.Delete2, htmlExtraProperties: "onclick=removeOvertime();", icon: new CommandIcon(null, "delete_20_regular")));

            return comms;
        }

        public CommandGroup ObjectIndexGroup(object detailHelper)
        {
            // Accepts either the helper object itself or a value whose string form is the helper
            // serialised as JSON, which is then deserialised.
            ObjectDetailHelper detail = detailHelper as ObjectDetailHelper;
            if (detail == null)
            {
                detail = JsonConvert.DeserializeObject<ObjectDetailHelper>(detailHelper.ToString());
            }

            CommandGroup comms = new CommandGroup(detail.ShowCommandsInContextMenu);

            // The service list may contain entries whose Action is "FILLER". They act only as
            // markers between the visible commands and the collapsed ones.
            var commsHide = _commandService.GetCommandFor(Command.CommandsFor.CommandsForObjectIndex, detail).ToList();

            // The markers are removed from the commands that get shown.
            comms.Commands = commsHide.Where(coms => coms.Action != "FILLER").ToList();

            // The visible count is the number of commands before the first marker. For example,
            // [Edit, Send, FILLER, Delete] shows Edit and Send, and Delete is collapsed. With no
            // marker at all, every command counts as visible.
            comms.VisibleCommandsCount = commsHide.TakeWhile(com => com.Action != "FILLER").Count();
            return comms;
        }

        /// <summary>
        /// Handler pro vytvoření příkazu pro Detail ve formátu CommandGroupType.Rollable. (Upozornění: kontextové okno vyžaduje mnou změněný .js <example '\Scripts\Common\commandclass.js'</example>)
        /// Volat názvem jehož první písmeno je velké kvůli DefValue.cshtml
        /// </summary>
        /// <param name="detailHelper">pomocná struktura <see cref="ObjectDetailHelper"/> k tisku detailu</param>
        /// <param name="name">zavoláno jménem s velkým prvním písmenem</param>
        /// <param name="showContextMenu">zda chcete zobrazit v rolovacím menu příkazy</param>
        private CommandGroup ObjectIndexShortGroup(object detailHelper, object name, object showContextMenu)
        {
            // The name is decoded twice, so a name that arrives HTML-encoded twice is shown as
            // plain text. For example, "&amp;amp;" becomes "&".
            Command inline = new Command(HttpUtility.HtmlDecode(HttpUtility.HtmlDecode(name.ToString())), icon: new CommandIcon(null, "phone_laptop_20_regular"));
            // Anything that is not a bool, including null, counts as true.
            bool collapsed = (showContextMenu as bool?) ?? true;
            // The decoded name becomes the header command of the rollable group, and the service's
            // commands become its entries.
            CommandGroup com = new CommandGroup(CommandGroupType.Rollable, inline, showInContextMenu: collapsed);
            // Unlike ObjectIndexGroup, the FILLER markers are only dropped here, and no visible
            // count is derived from where they sit.
            com.Commands = _commandService.GetCommandFor(Command.CommandsFor.CommandsForObjectIndex, detailHelper).
                ToList().
                Where(coms => coms.Action != "FILLER").ToList();

            return com;
        }

        public CommandGroup AddPersonGroup()
        {
            CommandGroup comms = new CommandGroup();
            comms.Commands.Add(new Command(Localization.NewUser, Command.ControllerNames.Person.Create, null, new CommandIcon(null, "add_circle_20_regular"), true));

            return comms;
        }

        public CommandGroup AddSignatureGroup()
        {
            CommandGroup comms = new CommandGroup();
            comms.Commands.Add(new Command(Localization.Add, Command.ControllerNames.Person.AddSignature,
                icon: new CommandIcon(null, "add_circle_20_regular")));

            return comms;
        }

        public CommandGroup NewTicketTemplateGroup()
        {
            CommandGroup comms = new CommandGroup();
            comms.Commands.Add(new Command(Localization.NewTicketTemplate, Command.ControllerNames.TicketTemplate.New,
                icon: new CommandIcon(null, "add_circle_20_regular")));

            return comms;
        }

        public CommandGroup EditActGroup(object actDetailModel, object translate)
        {
            CommandGroup comms = new CommandGroup();
            // The direct cast requires an ActDetailModel, and any other type throws
            // InvalidCastException.
            ActDetailModel model = (ActDetailModel)actDetailModel;

            // autodetect feeds only the Translate route. The Reply and Forward routes take
            // addActFromPersonIdCondition instead, and both stay true.
            var autodetect = true;

            bool onlyRequester = PersonPrincipal.CurrentPerson.IsOnlyRequester();
            bool hasRightForEditWorktimeAct = PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.WorkTime);
            bool addActFromPersonIdCondition = true;
            // A translate argument that is not a bool, or is null, means no Translate command.
            bool translateBool = translate as bool? ?? false;


            if (model.iActId != null)
            {
                // && binds tighter than ||, so the test reads (requester with the WorkTime role
                // who wrote the act) or (not only a requester). For example, a requester without
                // that role, or one editing another person's act, gets no Edit. A non-requester
                // always gets it.
                if (onlyRequester && hasRightForEditWorktimeAct && (PersonPrincipal.CurrentPersonId == model.liActFromPersonId) || onlyRequester == false)
                {
                    comms.Commands.Add(new Command(Localization.Edit, Command.ControllerNames.Act.Edit,
                        new { id = model.iActId }, new CommandIcon(null, "edit_20_regular")));
                }
            }

            if (model.liActKindId != 9 && // i work reports (extern)
                model.liActKindId != 11 && //coments
                model.iActId != null)
            {
                // A requester gets one Reply in ReplyMessage mode and no Forward. Everyone else
                // gets Reply in ReplyToAll mode plus Forward.
                if (!onlyRequester)
                    comms.Commands.Add(new Command(Localization.Reply, Command.ControllerNames.Act.New,
                        new { actId = model.iActId, kindId = tActKind.ActKind.Email, sendingMode = ActNewModel.SendingModes.ReplyToAll, autodetectMode = addActFromPersonIdCondition },
                        new CommandIcon(null, "arrow_reply_20_regular")));
                if (onlyRequester)
                    comms.Commands.Add(new Command(Localization.Reply, Command.ControllerNames.Act.New,
                        new { actId = model.iActId, kindId = tActKind.ActKind.Email, sendingMode = ActNewModel.SendingModes.ReplyMessage, autodetectMode = addActFromPersonIdCondition },
                        new CommandIcon(null, "arrow_reply_20_regular")));
                if (!onlyRequester)
                    comms.Commands.Add(new Command(Localization.Forward, Command.ControllerNames.Act.New,
                        new { actId = model.iActId, kindId = tActKind.ActKind.Email, sendingMode = ActNewModel.SendingModes.ForwardMessage, autodetectMode = addActFromPersonIdCondition },
                        new CommandIcon(null, "arrow_forward_20_regular")));
            }

            // Only kind 9 reaches this block, and the block above excludes kind 9, so Reply and
            // Forward are never added twice. The block applies to non-requesters and only to the
            // three listed operation ids.
            if (!onlyRequester &&
                model.liActKindId == 9 && // iwr
                (model.ActOperationId == 2
                 || model.ActOperationId == 9
                 || model.ActOperationId == 10))
            {
                comms.Commands.Add(new Command(Localization.Reply, Command.ControllerNames.Act.New,
                        new { actId = model.iActId, kindId = tActKind.ActKind.Email, sendingMode = ActNewModel.SendingModes.ReplyToAll, autodetectMode = addActFromPersonIdCondition },
                        new CommandIcon(null, "arrow_reply_20_regular")));
                comms.Commands.Add(new Command(Localization.Forward, Command.ControllerNames.Act.New,
                        new { actId = model.iActId, kindId = tActKind.ActKind.Email, sendingMode = ActNewModel.SendingModes.ForwardMessage, autodetectMode = addActFromPersonIdCondition },
                        new CommandIcon(null, "arrow_forward_20_regular")));
            }

            // Delete and Translate are added last and counted, so the visible count cuts exactly
            // those trailing commands off into the collapsed part.
            if (model.iActId != null)
            {
                int collapsedCommandsCount = 0;

                // The cast cannot fail here because of the null check above.
                int actId = (int)model.iActId;
                DeleteActModel deleteModel = new DeleteActModel(actId);
                // DeleteActModel decides the delete right for this act id. The script call passes
                // deleteSucceededCallback for the page to run after a successful delete.
                if (deleteModel.HasRightToDelete())
                {
                    comms.Commands.Add(new Command(Localization.RemoveAct,
                            htmlExtraProperties: $"onclick=deleteAct({model.iActId},deleteSucceededCallback,true);", icon: new CommandIcon(null, "delete_20_regular")));
                    collapsedCommandsCount++;
                }

                
                // Translate needs the translation feature activated, the database setting enabled,
                // and the caller's flag set to true. The route asks the Act Index to reload the
                // act with translation on.
                if (ActivationHelper.IsAutomaticContentTranslationActivated && DbProperty.AutomaticContentTranslation_Enabled && translateBool)
                {
                    comms.Commands.Add(new Command(Localization.Translate, Command.ControllerNames.Act.Index, new { actId = model.iActId, ticketId = model.liActHdTicketId, autodetectMode = autodetect, translate = true },
                                 new CommandIcon(null, "translate_20_regular")));
                    collapsedCommandsCount++;

                }

                // For example, Edit, Reply, Forward, Delete and Translate make 5 commands with 2
                // counted, so 3 stay visible and 2 collapse. The count is only set when the act id
                // is present.
                comms.VisibleCommandsCount = comms.Commands.Count - collapsedCommandsCount;
            }

            return comms;
        }

        public CommandGroup ShowAndEditAndRemoveKnowledgeGroup(object param1, object param2)
        {
            CommandGroup comms = new CommandGroup(true);
            // string.Equals(object) matches only a string equal to "true" with the same casing. A
            // boxed bool true therefore gives false.
            bool canRestore = "true".Equals(param2);

            comms.Commands.Add(new Command(Localization.Show, Command.ControllerNames.Knowledge.Index, new { id = Command.GetIntFromObject(param1) },
                    icon: new CommandIcon(null, "open_20_regular"), true));
            comms.Commands.Add(new Command(Localization.Edit, Command.ControllerNames.Knowledge.Edit, new { id = Command.GetIntFromObject(param1) },
                    icon: new CommandIcon(null, "edit_20_regular"), true, true));
            // Exactly one of Restore or Delete is added, never both.
            if (canRestore)
            {
                comms.Commands.Add(new Command(Localization.RestoreRemoved, "", "", null, "",
                    $"onclick=restore();", new CommandIcon(null, "delete_off_20_regular")));
            }
            else
            {
                comms.Commands.Add(new Command(Localization.Delete2, "", "", null, "",
                    $"onclick=removeKnowledge();", new CommandIcon(null, "delete_20_regular")));
            }
            return comms;
        }

        public CommandGroup EditAndScheduleAndRemoveTicketTemplateGroup(object param1, object param2)
        {
            CommandGroup comms = new CommandGroup(true);
            // Any argument whose text is not empty adds Restore next to Delete. So, unlike the
            // knowledge group, both can appear together.
            string canRestore = param2.ToString();

            comms.Commands.Add(new Command(Localization.Edit, Command.ControllerNames.TicketTemplate.Edit,
                    new { id = Command.GetIntFromObject(param1) }, new CommandIcon(null, "edit_20_regular"), true, true));
            comms.Commands.Add(new Command(Localization.Schedule, Command.ControllerNames.TicketTemplate.Schedule,
                    new { id = Command.GetIntFromObject(param1) }, new CommandIcon(null, "clock_20_regular"), true, true));
            comms.Commands.Add(new Command(Localization.Delete2, "", "", null, "",
                    $"onclick=removeTemplates();", new CommandIcon(null, "delete_20_regular")));
            if (canRestore != "")
                comms.Commands.Add(new Command(Localization.RestoreRemoved, "", "", null, "",
                    $"onclick=restoreTemplates();", new CommandIcon(null, "delete_off_20_regular")));
            return comms;
        }

        public CommandGroup RemoveAndRestoreTicketTemplateGroup(object canRestore)
        {
            CommandGroup comms = new CommandGroup(true);

            comms.Commands.Add(new Command(Localization.Delete2, "", "", null, "",
                $"onclick=removeTemplates();", new CommandIcon(null, "delete_20_regular")));
            // Restore is added only when the argument converts to 1. Delete is always present.
            if (Command.GetIntFromObject(canRestore) == 1)
                comms.Commands.Add(new Command(Localization.RestoreRemoved, "", "", null, "",
                    $"onclick=restoreTemplates();", new CommandIcon(null, "delete_off_20_regular")));
            return comms;
        }

        public CommandGroup EditAndRemoveSignatureGroup(object param)
        {
            CommandGroup comms = new CommandGroup(true);
            // The id goes only into the Edit route. The removeSignature handler is called without
            // arguments.
            comms.Commands.Add(new Command(Localization.Edit, Command.ControllerNames.Person.EditSignature,
                new { id = Command.GetIntFromObject(param) }, new CommandIcon(null, "edit_20_regular"), true, true));
            comms.Commands.Add(new Command(Localization.Delete2, "", "", null, "",
                $"onclick=removeSignature();", new CommandIcon(null, "delete_20_regular")));
            return comms;
        }

        public CommandGroup SetOutOfOfficeForPersonGroup(object param)
        {
            CommandGroup comms = new CommandGroup(true);
            // The single command only calls setOutOfOffice without arguments, so the person it
            // applies to comes from the page.
            comms.Commands.Add(new Command(Localization.SetOutOfOfficeForPerson, "", "", null, "",
                    $"onclick=setOutOfOffice();", new CommandIcon(null, "settings_20_regular")));
            return comms;
        }

        public CommandGroup EditSetPswrdAndRemovePersonGroup(object personId, object isFromAd)
        {
            int personIdInt = Command.GetIntFromObject(personId);
            bool isFromADInt = Command.GetIntFromObject(isFromAd) == 1;
            // When the target person is an admin and the current person is not, nothing is added
            // and an empty group is returned.
            bool adminEditedByNotAdmin = PersonRights.IsAdmin(personIdInt) && !PersonPrincipal.CurrentPerson.IsAdmin();

            CommandGroup comms = new CommandGroup(true);

            if (!adminEditedByNotAdmin)
            {
                comms.Commands.Add(new Command(Localization.Edit, Command.ControllerNames.Person.Edit,
                    new { id = personIdInt }, new CommandIcon(null, "edit_20_regular"), true, true));

                // Change Password is offered only when the second argument converts to 1. Its
                // handler receives the person id directly.
                if (isFromADInt)
                {
                    comms.Commands.Add(new Command(Localization.ChangePassword, "", "", null, "",
                        $"onclick=setUserPassword({personIdInt});", new CommandIcon(null, "password_20_regular")));
                }
                // Delete is added whenever Edit is. Its handler, like the other page scripts,
                // takes no id.
                comms.Commands.Add(new Command(Localization.Delete2, "", "", null, "",
                    "onclick=deletePerson();", new CommandIcon(null, "delete_20_regular")));
            }

            return comms;
        }

        public CommandGroup ShowAndEditAndSendGroup(object param1, object param2)
        {
            CommandGroup comms = new CommandGroup(true);
            // As in the knowledge group, only the exact string "true" enables Hide.
            bool canHide = "true".Equals(param2);
            int id = Command.GetIntFromObject(param1);
            comms.Commands.Add(new Command(Localization.Show, Command.ControllerNames.News.ShowNews, new { id },
                    icon: new CommandIcon(null, "open_20_regular"), true));
            comms.Commands.Add(new Command(Localization.Edit, Command.ControllerNames.News.Edit, new { id },
                new CommandIcon(null, "edit_20_regular"), true, true
            ));
            // Send needs a configured standard sender address. The command service builds it to
            // open in a new window and a popup.
            if (!string.IsNullOrEmpty(DbProperty.MimerexStandardSenderAddress))
            {
                comms.Commands.Add(_commandService.SendNewsCommand(id, openInNewWindow: true, openInPopup: true));
            }
            

            // Id 0 gets no Hide command, even when canHide is true.
            if (Command.GetIntFromObject(param1) != 0 && canHide)
            {
                comms.Commands.Add(new Command(Localization.HideForAll, "", "", null, "",
                    "onclick=hide();", new CommandIcon(null, "eye_off_20_regular")));
            }
            return comms;
        }
    }
}
