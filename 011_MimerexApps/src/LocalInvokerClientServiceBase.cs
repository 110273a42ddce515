/*
 * Routes custom-app requests for tickets, acts, objects, entities, views and periodic jobs to two
 * places: apps run through a locally cached DatabaseAppInvoker, and an
 * IInternalCustomAppsClientService resolved from a fresh DI scope. Notification methods call the
 * local apps first and then forward the same request to the resolved service. Run and lookup
 * methods use a local answer when a matching app gives one and otherwise ask the service, while
 * Show methods return local entries followed by the service's. The
 * DbProperty.CustomApps_ProcessAllApplications flag turns the local path off and the service path
 * on; without it, the service is used only when the AM or SD custom-apps module is activated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Mimerex.API;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.API.Common.Model.CustomApps.Requests;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Setting;
using Mimerex.API.Utils;
using Mimerex.Apps.API;
using Mimerex.Context;
using Microsoft.Extensions.DependencyInjection;
using CommandDesc = Mimerex.API.Common.Model.CustomApps.CommandDesc;
using ObjectPropertyModifyResult = Mimerex.API.Common.Model.CustomApps.ObjectPropertyModifyResult;
using CommandResult = Mimerex.API.Common.Model.CustomApps.CommandResult;
using CustomViewDesc = Mimerex.API.Common.Model.CustomApps.CustomViewDesc;
using ObjectMoveResult = Mimerex.API.Common.Model.CustomApps.ObjectMoveResult;
using MessageType = Mimerex.API.Common.Model.CustomApps.MessageType;

// ReSharper disable InconsistentNaming

namespace Mimerex.Apps
{
    /// <summary>
    /// One object implements all four client-service interfaces, so a caller of any of them reaches
    /// the same local-then-service routing. The class holds no fields; shared state is the cached
    /// invoker plus the locals that each callback captures.
    /// </summary>
    public abstract class LocalInvokerClientServiceBase : ICustomAppsClientService, IAMCustomAppsClientService, ISDCustomAppsClientService, ICommonCustomAppsClientService
    {
        /// <summary>
        /// Supplies the person id passed to the local invoker. It is read only when InvokeLocal
        /// actually takes the local path.
        /// </summary>
        protected abstract int GetCurrentPersonId();

        protected IAppInvoker LocalAppInvoker
        {
            get
            {
                // Each read goes through the cache under the key "AppInvoker". A new
                // DatabaseAppInvoker is built only on a miss and is then reused for up to 20
                // hours, with the LocalOnly flag passed to the cache.
                return CacheUtil.GetOrCreateCachedItem("AppInvoker", () => new DatabaseAppInvoker(), TimeSpan.FromHours(20), CacheUtil.SpecialCacheFlags.LocalOnly);
            }
        }

        /// <summary>
        /// Runs call against each local app implementing T in certified-only mode. CallerMemberName
        /// fills callingMethod with the public method's name, for example "ICommand_Run", so
        /// callers never pass it. Callers return true once an app matched or was handled, and false
        /// to skip an app.
        /// </summary>
        protected void InvokeLocal<T>(Func<T, bool> call, [CallerMemberName] string callingMethod = null) where T : ICustomWS
        {
            // When the process-all flag is set, no local app runs and GetCurrentPersonId is not
            // called. InvokeOriginal then always takes its service path, so the service alone
            // answers.
            if (!DbProperty.CustomApps_ProcessAllApplications)
            {
                var personId = GetCurrentPersonId();
                LocalAppInvoker.Invoke(call, IAppInvoker.CertifiedAppsMode.CertifiedAppsOnly, personId, callingMethod);
            }
        }
        /// <summary>
        /// Returns defaultValue without touching DI unless a custom-apps module is active or the
        /// process-all flag is set.
        /// </summary>
        protected T InvokeOriginal<T>(Func<ICustomAppsClientService, T> call, T defaultValue = default(T))
        {
            if ((Activation.IsModuleActivated(Global.ModuleInfo.ModuleId.AMCustomApps) || Activation.IsModuleActivated(Global.ModuleInfo.ModuleId.SDCustomApps)) || DbProperty.CustomApps_ProcessAllApplications)
            {
                // The scope is disposed as soon as call returns, so the resolved service lives
                // only for this one request.
                using (var scope = LibraryLifecycle.ServiceProvider.CreateScope())
                {
                    // GetRequiredService throws if the service is not registered, rather than
                    // returning null.
                    var service = scope.ServiceProvider.GetRequiredService<IInternalCustomAppsClientService>();
                    return call(service);
                }
            }
            else
            {
                // Callers pass null for single results and Enumerable.Empty for lists, so Show
                // methods can concatenate even when no module is active.
                return defaultValue;
            }
        }
        /// <summary>
        /// Wraps the action as a function so the void notifications share the same gating and scope
        /// handling.
        /// </summary>
        protected void InvokeOriginal(Action<ICustomAppsClientService> call)
        {
            InvokeOriginal(s =>
            {
                call(s);
                // Placeholder result that exists only to satisfy the generic overload; it is
                // discarded.
                return 0;
            });
        }
        /// <summary>
        /// Looks a command up by id among local ticket-command apps first and falls back to the
        /// service when none matches.
        /// </summary>
        public CommandDesc GetCommand(GetCommandRequest request)
        {
            API.CommandDesc commandFound = null;
            InvokeLocal<ICommand>(f =>
            {
                if (f.CommandDesc.Id == request.CommandId)
                {
                    // Captured by the closure so the match survives past InvokeLocal; the API type
                    // is mapped to the model type below.
                    commandFound = f.CommandDesc;
                    return true;
                }
                return false;
            });

            // Copies the four fields into the lower-case model type used by the client interfaces.
            if (commandFound != null)
                return new CommandDesc()
                {
                    id = commandFound.Id,
                    name = commandFound.Name,
                    icon = commandFound.Icon,
                    position = commandFound.Position
                };

            // The delegate parameter is typed ICustomAppsClientService, so the cast is needed to
            // reach this method. It throws InvalidCastException if the resolved service does not
            // implement the SD interface.
            return InvokeOriginal(sc => ((ISDCustomAppsClientService)sc).GetCommand(request), null);
        }

        /// <summary>
        /// Same lookup as GetCommand, but over general-command apps.
        /// </summary>
        public CommandDesc GetGeneralCommand(GetGeneralCommandRequest request)
        {
            API.CommandDesc commandFound = null;
            InvokeLocal<IGeneralCommand>(f =>
            {
                if (f.CommandDesc.Id == request.CommandId)
                {
                    commandFound = f.CommandDesc;
                    return true;
                }
                return false;
            });

            if (commandFound != null)
                return new CommandDesc()
                {
                    id = commandFound.Id,
                    name = commandFound.Name,
                    icon = commandFound.Icon,
                    position = commandFound.Position
                };

            return InvokeOriginal(sc => ((ISDCustomAppsClientService)sc).GetGeneralCommand(request), null);

        }

        /// <summary>
        /// Notification: every local act app is told first, then the service receives the same
        /// request whatever the local apps did.
        /// </summary>
        public void IActAutoAction_OnActChanged(OnActChangedRequest onActChangedRequest)
        {
            InvokeLocal<IActAutoAction>(f =>
            {
                // A connection scope is opened per app call, and its legacy connection and
                // transaction are handed to the app.
                using (var scope = MimerexContext.GetConnectionScope())
                    f.OnActChanged(scope.LegacyConnection, scope.LegacyTransaction, onActChangedRequest.ActId, onActChangedRequest.PersonId, onActChangedRequest.Properties);
                return true;
            });

            InvokeOriginal(s => ((ISDCustomAppsClientService)s).IActAutoAction_OnActChanged(onActChangedRequest));
        }

        public void IActAutoAction_OnActCreated(OnActCreatedRequest onActCreatedRequest)
        {
            InvokeLocal<IActAutoAction>(f =>
            {
                using (var scope = MimerexContext.GetConnectionScope())
                    f.OnActCreated(scope.LegacyConnection, scope.LegacyTransaction, onActCreatedRequest.ActId, onActCreatedRequest.PersonId);
                return true;
            });

            InvokeOriginal(s => ((ISDCustomAppsClientService)s).IActAutoAction_OnActCreated(onActCreatedRequest));
        }

        public void IActAutoAction_OnActRemoved(OnActRemovedRequest request)
        {
            InvokeLocal<IActAutoAction>(f =>
            {
                using (var scope = MimerexContext.GetConnectionScope())
                    f.OnActRemoved(scope.LegacyConnection, scope.LegacyTransaction, request.ActId, request.PersonId);
                return true;
            });

            InvokeOriginal(s => ((ISDCustomAppsClientService)s).IActAutoAction_OnActRemoved(request));
        }

        /// <summary>
        /// Runs the ticket command whose CommandDesc id matches. The tuple holds success, message
        /// and output.
        /// </summary>
        public CommandResult ICommand_Run(RunCustomTicketCommandRequest request)
        {
            Tuple<bool, string, string> commandResult = null;
            InvokeLocal<ICommand>(f =>
            {
                // Non-matching apps are skipped, leaving commandResult null so that the service is
                // asked instead.
                if (f.CommandDesc.Id != request.CommandId)
                    return false;

                using (var scope = MimerexContext.GetConnectionScope())
                    commandResult = f.Run(scope.LegacyConnection, request.TicketId, request.PersonId);

                return true;
            });

            if (commandResult != null)
            {
                // For example, (true, "Done", "x") becomes Information with "Done" and "x", while
                // (false, "Failed", "x") becomes Error with "Failed" and drops "x".
                if (commandResult.Item1)
                    return new CommandResult(MessageType.Information, commandResult.Item2, commandResult.Item3);

                return new CommandResult(MessageType.Error, commandResult.Item2, null);
            }

            return InvokeOriginal(sc => ((ISDCustomAppsClientService)sc).ICommand_Run(request), null);

        }

        /// <summary>
        /// Collects the local commands whose Show returns true for this ticket and person, then
        /// appends the service's list.
        /// </summary>
        public List<CommandDesc> ICommand_Show(GetCustomTicketCommandsRequest request)
        {
            List<API.CommandDesc> commandDesc = new List<API.CommandDesc>();
            InvokeLocal<ICommand>(f =>
            {
                using (var scope = MimerexContext.GetConnectionScope())
                    if (f.Show(scope.LegacyConnection, request.TicketId, request.PersonId))
                        commandDesc.Add(f.CommandDesc);
                return true;
            });


            // Local entries come first, then the service's. With no active module the default
            // Empty sequence leaves only the local ones.
            return new []
                   {
                       commandDesc.Select(x => new CommandDesc
                       {
                           id = x.Id,
                           name = x.Name,
                           icon = x.Icon,
                           position = x.Position
                       }),
                       this.InvokeOriginal(sc => ((ISDCustomAppsClientService)sc).ICommand_Show(request), Enumerable.Empty<CommandDesc>())
                   }
                    .SelectMany(x => x)
                    .ToList();
        }

        /// <summary>
        /// Entity commands match on f.Id rather than on a CommandDesc, and Run takes no connection
        /// argument.
        /// </summary>
        public CommandResult IEntityCommand_Run(RunCustomEntityCommandRequest request)
        {
            CommandResult commandResult = null;
            InvokeLocal<IEntityCommand>(f =>
            {
                if (f.Id != request.CommandId)
                    return false;

                // The scope is opened but not passed; it stays open for the length of Run.
                using (MimerexContext.GetConnectionScope())
                {
                    // The app's result is handed on as information when complete, else as an error.
                    var appResult = f.Run(request.EntityId, request.PersonId);
                    // A null app result leaves commandResult null, so the service is asked as if
                    // no app matched.
                    if (appResult != null)
                        commandResult = new CommandResult(appResult.Complete ? MessageType.Information : MessageType.Error, appResult.Message, appResult.Url);
                }

                return true;
            });

            if (commandResult != null)
                return commandResult;

            // The cast goes to the common interface here, not the SD one.
            return InvokeOriginal(sc => ((ICommonCustomAppsClientService)sc).IEntityCommand_Run(request), null);

        }

        /// <summary>
        /// Only apps whose Entity equals the requested entity are asked.
        /// </summary>
        public List<EntityCommandShowResult> IEntityCommand_Show(GetCustomEntityCommandRequest request)
        {
            List<EntityCommandShowResult> commandDesc = new List<EntityCommandShowResult>();
            InvokeLocal<IEntityCommand>(f =>
            {
                if (f.Entity != request.Entity)
                    return false;

                using (MimerexContext.GetConnectionScope())
                {
                    var result = f.Show(request.EntityId, request.PersonId);
                    if (result.Show)
                    {
                        // The app's Id and Entity are stamped on its result so the caller can tell
                        // which app produced each entry.
                        result.Id = f.Id;
                        result.Entity = f.Entity;
                        commandDesc.Add(result);
                    }
                }

                return true;
            });

            return commandDesc.Concat(InvokeOriginal(sc => ((ICommonCustomAppsClientService)sc).IEntityCommand_Show(request), Enumerable.Empty<EntityCommandShowResult>())).ToList();
        }

        /// <summary>
        /// Unlike entity commands, tabs are not filtered by entity; every tab app is asked.
        /// </summary>
        public List<EntityTabShowResult> IEntityTab_Show(GetCustomEntityTabRequest request)
        {
            List<EntityTabShowResult> commandDesc = new List<EntityTabShowResult>();
            InvokeLocal<IEntityTab>(f =>
            {
                using (MimerexContext.GetConnectionScope())
                {
                    var result = f.Show(request.EntityId, request.PersonId);
                    // A tab is listed only if the result exists, says Show, and carries a
                    // non-empty Url.
                    if (result != null && result.Show && !string.IsNullOrEmpty(result.Url))
                    {
                        result.Id = f.Id;
                        commandDesc.Add(result);
                    }
                }

                return true;
            });

            return commandDesc.Concat(InvokeOriginal(sc => ((ICommonCustomAppsClientService)sc).IEntityTab_Show(request), Enumerable.Empty<EntityTabShowResult>())).ToList();
        }

        public CommandResult IGeneralCommand_Run(RunCustomGeneralCommandRequest request)
        {
            CommandResult commandResult = null;
            InvokeLocal<IGeneralCommand>(f =>
            {
                // The match is on CommandDesc.Id, as for ticket commands.
                if (request.CommandId == f.CommandDesc.Id)
                {
                    Tuple<bool, string, string> appResult;
                    using (var scope = MimerexContext.GetConnectionScope())
                        appResult = f.Run(scope.LegacyConnection, request.PersonId);
                    // As for ticket commands: success shows the message and output as information,
                    // failure only the message, as an error.
                    commandResult = appResult.Item1 ? new CommandResult(MessageType.Information, appResult.Item2, appResult.Item3) : new CommandResult(MessageType.Error, appResult.Item2, null);
                    return true;
                }
                return false;
            });

            if (commandResult != null)
                return commandResult;

            // Reached only when no local app matched the id.
            return InvokeOriginal(sc => ((ISDCustomAppsClientService)sc).IGeneralCommand_Run(request), null);

        }

        /// <summary>
        /// Same merge as ICommand_Show, but Show gets only the connection and the person id.
        /// </summary>
        public List<CommandDesc> IGeneralCommand_Show(CustomGeneralCommandsRequest request)
        {
            List<API.CommandDesc> commandDesc = new List<API.CommandDesc>();
            InvokeLocal<IGeneralCommand>(f =>
            {
                using (var scope = MimerexContext.GetConnectionScope())
                    if (f.Show(scope.LegacyConnection, request.PersonId))
                        commandDesc.Add(f.CommandDesc);
                return true;
            });


            return new []
                   {
                       commandDesc.Select(x => new CommandDesc
                       {
                           id = x.Id,
                           name = x.Name,
                           icon = x.Icon,
                           position = x.Position
                       }),
                       this.InvokeOriginal(sc => ((ISDCustomAppsClientService)sc).IGeneralCommand_Show(request), Enumerable.Empty<CommandDesc>())
                   }
                .SelectMany(x => x)
                .ToList();
        }

        /// <summary>
        /// Notification: local apps first, then the service through the AM interface.
        /// </summary>
        public void IObjectMoveAutoAction_OnObjectMoved(OnObjectMovedRequest request)
        {
            InvokeLocal<IObjectMoveAutoAction>(f =>
            {
                using (var scope = MimerexContext.GetConnectionScope())
                    f.OnObjectMoved(scope.LegacyConnection, request.ObjectId, request.OldParentObjectId, request.PersonId);

                return true;
            });

            InvokeOriginal(s => ((IAMCustomAppsClientService)s).IObjectMoveAutoAction_OnObjectMoved(request));
        }

        /// <summary>
        /// Acts as a veto. A local app can refuse the move; otherwise the service decides.
        /// </summary>
        public ObjectMoveResult IObjectMoveAutoAction_OnObjectMoving(OnObjectMovingRequest request)
        {
            Tuple<bool, string> moveResult = null;
            InvokeLocal<IObjectMoveAutoAction>(f =>
            {
                using (var scope = MimerexContext.GetConnectionScope())
                    moveResult = f.OnObjectMoving(scope.LegacyConnection, request.ObjectId, request.NewParentObjectId, request.PersonId);

                return true;
            });

            // When there is no local result, or the local result allows the move, the service's
            // answer is returned, or null if no module is active.
            if (moveResult == null || moveResult.Item1)
                return InvokeOriginal(s => ((IAMCustomAppsClientService)s).IObjectMoveAutoAction_OnObjectMoving(request), null);

            // Only a local refusal reaches here, so Success is always false. For example, (false,
            // "Locked") returns Success false with Message "Locked", and the service is not asked.
            return new ObjectMoveResult()
            {
                Success = moveResult?.Item1 ?? true,
                Message = moveResult?.Item2
            };
        }

        /// <summary>
        /// The event args bundle the object, the property kind, the person and the new value; the
        /// connection scope is opened but not passed.
        /// </summary>
        public void IObjectPropertyAutoAction_OnObjectPropertyModified(OnObjectPropertyModifiedRequest request)
        {
            InvokeLocal<IObjectPropertyAutoAction>(f =>
            {
                using (var scope = MimerexContext.GetConnectionScope())
                    f.OnObjectPropertyModified(new ObjectPropertyEventArgs(request.ObjectId, request.PropertyKindId, request.PersonId, request.NewValue));
                return true;
            });

            InvokeOriginal(s => ((IAMCustomAppsClientService)s).IObjectPropertyAutoAction_OnObjectPropertyModified(request));
        }

        /// <summary>
        /// Same veto pattern as OnObjectMoving: a local Success false is returned as is, otherwise
        /// the service decides.
        /// </summary>
        public ObjectPropertyModifyResult IObjectPropertyAutoAction_OnObjectPropertyModifying(OnObjectPropertyModifyingRequest request)
        {
            API.ObjectPropertyModifyResult modifyResult = null;
            InvokeLocal<IObjectPropertyAutoAction>(f =>
            {
                using (var scope = MimerexContext.GetConnectionScope())
                    modifyResult = f.OnObjectPropertyModifying(new ObjectPropertyEventArgs(request.ObjectId, request.PropertyKindId, request.PersonId, request.NewValue));
                return true;
            });

            if (modifyResult == null || modifyResult.Success)
                return InvokeOriginal(s => ((IAMCustomAppsClientService)s).IObjectPropertyAutoAction_OnObjectPropertyModifying(request), null);

            // Reached only on a local refusal, so Success is always false here.
            return new ObjectPropertyModifyResult()
            {
                Success = modifyResult?.Success ?? true,
                Message = modifyResult?.Message
            };
        }

        /// <summary>
        /// Runs every local periodic app with its own connection, then triggers the service's
        /// periodic run.
        /// </summary>
        public void IPeriodicAction_OnPeriod()
        {
            InvokeLocal<IPeriodicAction>(f =>
            {
                using (var scope = MimerexContext.GetConnectionScope())
                    f.OnPeriod(scope.LegacyConnection);
                return true;
            });

            InvokeOriginal(s => ((ISDCustomAppsClientService)s).IPeriodicAction_OnPeriod());
        }

        /// <summary>
        /// Unlike InvokeLocal, this path checks all apps rather than certified ones only, and it
        /// ignores both the process-all flag and module activation.
        /// </summary>
        public bool IsInterfaceActivated(IsInterfaceActivatedRequest request)
        {
            // The name is resolved only inside the Mimerex.Apps.API namespace. Type.GetType
            // without an assembly name searches the calling assembly and the core library, so an
            // unknown or foreign name yields false.
            var type = Type.GetType($"Mimerex.Apps.API.{request.Name}");
            if (type == null)
                return false;

            // For example, Name "ITicketAutoAction" resolves "Mimerex.Apps.API.ITicketAutoAction"
            // before the check.
            return this.LocalAppInvoker.IsInterfaceActivated(type, IAppInvoker.CertifiedAppsMode.AllApps);
        }

        /// <summary>
        /// Approval notifications pass the connection, the transaction, the ticket and the approval
        /// item. The OnApproverAdded and OnApproverCanceled handlers below pass a list of approval
        /// item ids.
        /// </summary>
        public void ITicketApprovalAutoAction_OnApproved(OnApprovedRequest request)
        {
            InvokeLocal<ITicketApprovalAutoAction>(f =>
            {
                using (var scope = MimerexContext.GetConnectionScope())
                    f.OnApproved(scope.LegacyConnection, scope.LegacyTransaction, request.TicketId, request.ApprovalItemId);
                return true;
            });

            InvokeOriginal(s => ((ISDCustomAppsClientService)s).ITicketApprovalAutoAction_OnApproved(request));
        }

        public void ITicketApprovalAutoAction_OnApproverAdded(OnApproverAddedRequest request)
        {
            InvokeLocal<ITicketApprovalAutoAction>(f =>
            {
                using (var scope = MimerexContext.GetConnectionScope())
                    f.OnApproverAdded(scope.LegacyConnection, scope.LegacyTransaction, request.TicketId, request.ApprovalItemIds);
                return true;
            });

            InvokeOriginal(s => ((ISDCustomAppsClientService)s).ITicketApprovalAutoAction_OnApproverAdded(request));
        }

        public void ITicketApprovalAutoAction_OnApproverCanceled(OnApproverCanceledRequest request)
        {
            InvokeLocal<ITicketApprovalAutoAction>(f =>
            {
                using (var scope = MimerexContext.GetConnectionScope())
                    f.OnApproverCanceled(scope.LegacyConnection, scope.LegacyTransaction, request.TicketId, request.ApprovalItemIds);
                return true;
            });

            InvokeOriginal(s => ((ISDCustomAppsClientService)s).ITicketApprovalAutoAction_OnApproverCanceled(request));
        }

        public void ITicketApprovalAutoAction_OnRejected(OnRejectedRequest request)
        {
            InvokeLocal<ITicketApprovalAutoAction>(f =>
            {
                using (var scope = MimerexContext.GetConnectionScope())
                    f.OnRejected(scope.LegacyConnection, scope.LegacyTransaction, request.TicketId, request.ApprovalItemId);
                return true;
            });

            InvokeOriginal(s => ((ISDCustomAppsClientService)s).ITicketApprovalAutoAction_OnRejected(request));
        }

        /// <summary>
        /// Ticket notifications follow the act pattern: local apps get the connection, the
        /// transaction and the changed properties, then the service is called.
        /// </summary>
        public void ITicketAutoAction_OnTicketChanged(OnTicketChangedRequest request)
        {
            InvokeLocal<ITicketAutoAction>(f =>
            {
                using (var scope = MimerexContext.GetConnectionScope())
                    f.OnTicketChanged(scope.LegacyConnection, scope.LegacyTransaction, request.TicketId, request.PersonId, request.Properties);
                return true;
            });

            InvokeOriginal(s => ((ISDCustomAppsClientService)s).ITicketAutoAction_OnTicketChanged(request));
        }

        public void ITicketAutoAction_OnTicketCreated(OnTicketCreatedRequest request)
        {
            InvokeLocal<ITicketAutoAction>(f =>
            {
                using (var scope = MimerexContext.GetConnectionScope())
                    f.OnTicketCreated(scope.LegacyConnection, scope.LegacyTransaction, request.TicketId, request.PersonId);
                return true;
            });

            InvokeOriginal(s => ((ISDCustomAppsClientService)s).ITicketAutoAction_OnTicketCreated(request));
        }

        /// <summary>
        /// Left to subclasses, which decide how mail is routed and what the returned flag means.
        /// </summary>
        public abstract bool IMailMessageAutoAction_OnMessageReceived(OnMessageReceivedRequest onMessageReceivedRequest);

        /// <summary>
        /// Lists local ticket views that yield a URL, followed by the service's views.
        /// </summary>
        public List<CustomViewDesc> IView_Show(GetCustomTicketViewRequest request)
        {
            List<CustomViewDesc> resultList = new List<CustomViewDesc>();
            InvokeLocal<IView>(f =>
            {
                // The using declaration keeps the scope open until the callback ends, which covers
                // the Show call.
                using var scope = MimerexContext.GetConnectionScope();
                string resultUrl = f.Show(scope.LegacyConnection, scope.LegacyTransaction, request.TicketId, request.PersonId);
                // A null, empty or whitespace URL means the app offers no view for this ticket.
                if (!string.IsNullOrWhiteSpace(resultUrl))
                {
                    resultList.Add(new CustomViewDesc
                    {
                        Name = f.name,
                        Url = resultUrl,
                        Id = f.id,
                    });
                }
                return true;
            });

            // Local views come first; with no active module only these are returned.
            return resultList.Concat(InvokeOriginal(sc => ((ISDCustomAppsClientService)sc).IView_Show(request), Enumerable.Empty<CustomViewDesc>())).ToList();
        }
    }
}
