/*
 * Turns a mail message from a client add-in into a service-desk ticket, and attaches people to
 * existing tickets. CreateTicket works inside one legacy transaction scope. It resolves the
 * requester, creates the ticket through the create-ticket service, adds Cc and Bcc people as
 * watchers, and may link an asset node. It then may stamp tenant and customer ids, writes tags and
 * labels to the ticket and the node, and commits last. AddParticipants resolves each listed person
 * through the private GetPerson and records watchers or assignments as notes through Add_Note,
 * with the resolved sender as author. GetCurrentPerson and GetCsNode serve the requester
 * resolution in CreateTicket.
 */
using Mimerex.API.Common.App;
using Mimerex.API.Common.Exceptions;
using Mimerex.API.Common.Helpers;
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.PersonRights;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Common.Utils;
using Mimerex.API.Global.Configuration.Database;
using Mimerex.API.Global.Model.Constants;
using Mimerex.API.Global.Repository.Interfaces;
using Mimerex.API.Global.Service.Interfaces;
using Mimerex.API.SD.Service.Helpers;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.SD.Service.Types;
using Mimerex.API.Utils;
using Mimerex.Context;
using Mimerex.Context.DB;
using Mimerex.Global;
using Mimerex.RestApi.Repositories.Addins.Interfaces;
using Mimerex.RestApi.Services.Common;
using Mimerex.RestApi.Services.Addins.Interfaces;
using MimerexApi.Models.Addins.Outlook;
using Dapper;
using Microsoft.AspNetCore.Http;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using SDConstants = Mimerex.API.SD.Model.Database.Constants;
using Mimerex.RestApi.Infrastructure;
using Mimerex.API.SD.Service;
using Mimerex.API.SD.Model;

namespace Mimerex.RestApi.Services.Addins
{
    internal partial class OutlookAddinService : BaseService, IOutlookAddinService
    {

        #region PublicMethods

        /// <summary>
        /// Returns the new ticket's id, reference and linked asset id. Every step that passes the
        /// scope's connection and transaction runs before the single Commit near the end, so an
        /// exception anywhere above that call leaves the method without committing.
        /// </summary>
        public CreateTicketResult CreateTicket(CreateTicketRequest message)
        {
            using (var scope = MimerexContext.GetLegacyTransactionScope())
            {
                try
                {
                    var connection = scope.Connection;
                    var transaction = scope.Transaction;
                    int? insertedTicketId;

                    Log.Debug("CreateTicket: Creating new ticket. Requester email: {Email}. Processor email: {ProcessorEmail}. Act: {ActId}. ProductCategory: {ProductCategoryId}",
                       message.Sender?.EmailAddress, message.Participants.Recipient?.EmailAddress, message.Act, message.ProductCategory);

                    // requesterPerson must end up non-null, because its intPersonId is read both
                    // when building the ticket and when checking the node-linking right.
                    tPerson requesterPerson;
                    Log.Trace("CreateTicket: Getting requester person.");
                    // With no sender address the requester starts as the calling person. A missing
                    // calling person is rejected at once, since every later step depends on it.
                    if (string.IsNullOrEmpty(message.Sender?.EmailAddress))
                    {
                        Log.Trace("CreateTicket: Getting requester person. CurrentPerson");
                        requesterPerson = GetCurrentPerson(connection, transaction);
                        if (requesterPerson == null)
                            throw new APIException(ErrorCode.InvalidRequest, "Requester not found.");

                        Log.Debug("CreateTicket: Current person: {CurrentPersonId}. Csnode: {CsNodeId}. SenderMAC: {SenderMAC}",
                            ContextUtil.PersonId, requesterPerson.CsNodeId, message.SenderMAC);
                        // Only callers whose role behaviors include SecConnector can have the
                        // requester swapped for the person assigned to the requesting computer.
                        // Any other caller is kept as the requester.
                        if (_personService.GetPersonRoleBehaviors(requesterPerson).Contains((int)RoleBehavior.BehaviorId.SecConnector))
                        {
                            Log.Trace("CreateTicket: requesterPerson is member of connectors group.");
                            // The computer is looked up only when SenderMAC is given. If it is
                            // absent, the branch below just logs and the connector stays the
                            // requester.
                            if (!string.IsNullOrEmpty(message.SenderMAC))
                            {
                                // GetCsNode decides by the text's shape whether to match a MAC
                                // column or a host-name column. The first try uses SenderMAC, and
                                // a miss falls back to SenderFQDN.
                                var csnode = GetCsNode(connection, transaction, message.SenderMAC);
                                if (csnode == null)
                                {
                                    // When the MAC lookup fails, a connector that sent no FQDN
                                    // fails the whole request; a second miss by DNS name also
                                    // fails it.
                                    if (string.IsNullOrEmpty(message.SenderFQDN))
                                        throw new APIException(ErrorCode.InvalidRequest,
                                            "Connector did not provide FQDN of requester's computer as Sender's email address was not defined.");

                                    Log.Trace("CreateTicket: CsNode not found by macAddress. Getting csnode by dns name {DnsName}",
                                         message.SenderFQDN);

                                    csnode = GetCsNode(connection, transaction, message.SenderFQDN);
                                    if (csnode == null)
                                        throw new APIException(ErrorCode.InvalidRequest,
                                            "Requester computer has not been found. Connector did not provide email address of requester and MAC Address of computer sending the ticket and computer not found by dns name. First scan computer with agent.");
                                }

                                Log.Trace("CreateTicket: Csnode found: {CsNodeId}", ((tCsNode)csnode).intCsNodeId);

                                int? CurrentNodePersonId;
                                // The join to tPerson means a computer whose assigned person row
                                // does not exist also yields null, the same as an unassigned
                                // computer.
                                var query = "SELECT [Person].intPersonId FROM tblCsNode CsNode JOIN tPerson Person on CsNode.intCsNodePersonId = Person.intPersonId WHERE CsNode.intCsNodeId = @intCsNodeId";
                                CurrentNodePersonId = connection.QueryFirstOrDefault<int?>(query, new { intCsNodeId = ((tCsNode)csnode).intCsNodeId }, transaction: transaction);

                                Log.Trace("CreateTicket: Current computer person: {CurrentNodePersonId}", CurrentNodePersonId);
                                // A non-null id replaces the connector with the computer's
                                // assigned person. Null falls through to the branch below.
                                if (CurrentNodePersonId != null)
                                {
                                    requesterPerson = _personRepository.NoTenSecGetById(CurrentNodePersonId);
                                }
                                else
                                {
                                    Log.Trace("CreateTicket: Currently logged user not found and current computer isn't assigned to anyone. Using temp user.");
                                    // Використовуємо людину для компа
                                    query = "SELECT TOP 1 Person.* FROM [tPerson] as Person WHERE [Person].strPersonEmail = @Email OR [Person].sPersonAD = @Username";
                                    // Sender address is empty on this branch, so the lookup is
                                    // skipped and the connector itself stays the requester.
                                    if (!string.IsNullOrEmpty(message.Sender?.EmailAddress))
                                        requesterPerson = connection.Query<tPerson>(query, new { Email = message.Sender?.EmailAddress, Username = message.Sender?.EmailAddress.Split('@')[0] }, transaction: transaction).FirstOrDefault() ?? requesterPerson;
                                }
                            }
                            else
                            {
                                // With no MAC supplied, nothing is looked up and the connector
                                // itself remains the requester.
                                Log.Trace("CreateTicket: Ticket did not contain mac address and current person is member of connectors group. Using resolveCookie");
                            }
                        }
                        else
                        {
                            // A caller without the connector behavior who sends no sender address
                            // creates the ticket as themselves.
                            Log.Trace("CreateTicket: Connector is not member of connectors group. Using filled values.");
                        }
                    }
                    else
                    {
                        Log.Trace("CreateTicket: Using senders email.");
                        // Використовуємо людину для письма
                        tPerson currentPerson = GetCurrentPerson(connection, transaction);
                        var query = "SELECT TOP 1 Person.* FROM [dbo].[tPerson] as Person WHERE [Person].strPersonEmail = @Email OR [Person].sPersonAD = @Username";
                        requesterPerson = connection.Query<tPerson>(query, new { Email = message.Sender?.EmailAddress, Username = message.Sender?.EmailAddress.Split('@')[0] }, transaction: transaction).FirstOrDefault() ?? currentPerson;
                    }

                    int intServiceId = message.Act;

                    Log.Trace("CreateTicket: Creating new ticket with process template {ProcessTemplateId}. Section: {SectionId}",
                        intServiceId, message.ProductCategory);

                    // Subject becomes the ticket name, ProductCategory becomes the section, and
                    // the resolved requester becomes the ticket's user.
                    tHdTicket ticket = new tHdTicket()
                    {
                        sHdTicket = message.Subject,
                        liHdTicketHdSectionId = message.ProductCategory,
                        liHdTicketUserPersonId = (int)requesterPerson.intPersonId
                    };

                    // The body and every attachment's content, name and size form the HTML
                    // description. The model asks Create to load requester data and to send
                    // notifications.
                    var newTicketModel = new NewTicketModel()
                    {
                        Ticket = ticket,
                        LoadRequesterData = true,
                        SendNotification = true,
                        Description = new Mimerex.API.Common.Model.HtmlTextModel(message.Body, message.Attachments.Select(x => new Mimerex.API.SD.Model.Attachment()
                        {
                            Content = x.Content,
                            Name = x.Name,
                            Size = x.Size
                        }))
                    };

                    // The new id is read back from the same ticket object passed to Create. Every
                    // later step uses that id as the ticket key.
                    _createTicketService.Create(newTicketModel);

                    insertedTicketId = ticket.iHdTicketId;
                    Log.Debug("CreateTicket: Ticket created. Ticketid: {TicketId}", insertedTicketId);


                    // Each Cc address is resolved through AddinsUtils.GetPerson, and each found
                    // person is added as a watcher via AddWatcherIfNotCheckboxQuery, with the
                    // ticket id as reqname. An unknown address is only logged, so it does not stop
                    // ticket creation.
                    if (message.Participants.Cc?.Count > 0)
                    {
                        foreach (var participant in message.Participants.Cc)
                        {
                            // Добавляем пользователя к заявке, если его еще нет
                            Log.Trace("CreateTicket: Getting cc user Person: {CCUser}", participant.EmailAddress);
                            // This is the AddinsUtils lookup, not this class's GetPerson, so the
                            // tenant-rights filter in GetPerson does not apply here.
                            tPerson person = AddinsUtils.GetPerson(connection, transaction, participant.EmailAddress, participant.Name);
                            if (person != null)
                            {
                                Log.Debug("CreateTicket: Adding watcher user PersonId: {CCPersonId}", person.intPersonId);
                                connection.Execute(AddinsConstants.AddWatcherIfNotCheckboxQuery, new
                                {
                                    personid = (int)person.intPersonId,
                                    reqname = insertedTicketId
                                }, transaction: transaction);
                            }
                            else
                            {
                                Log.Info("CreateTicket: tPerson {Participant} not found.", participant.FullName);
                            }
                        }
                    }

                    // Bcc people get the same watcher treatment as Cc people, so an address listed
                    // in both goes through the watcher query twice.
                    if (message.Participants.Bcc?.Count > 0)
                    {
                        foreach (var participant in message.Participants.Bcc)
                        {
                            // Добавляем пользователя к заявке, если его еще нет
                            Log.Trace("CreateTicket: Getting bcc user Person: {BCCUser}", participant.EmailAddress);
                            tPerson bCCUser = AddinsUtils.GetPerson(connection, transaction, participant.EmailAddress, participant.Name);
                            if (bCCUser != null)
                            {
                                Log.Debug("CreateTicket: Adding watcher user PersonId: {BCCPersonId}", bCCUser.intPersonId);
                                connection.Execute(AddinsConstants.AddWatcherIfNotCheckboxQuery, new
                                {
                                    personid = (int)bCCUser.intPersonId,
                                    reqname = insertedTicketId
                                }, transaction: transaction);
                            }
                            else
                            {
                                Log.Info("CreateTicket: BCC participant {Participant} not found.", participant.FullName);
                            }
                        }
                    }

                    Log.Trace("CreateTicket: Getting CsNode that ticket will be linked to.");

                    // csNodeId stays 0 when neither an explicit OutputCsNodeId nor a node matching
                    // OutgoingSenderMAC exists.
                    int csNodeId = 0;
                    if (string.IsNullOrEmpty(message.OutputCsNodeId))
                    {
                        //Пробуємо отримати ПК з Outlook MAC
                        Log.Trace("CreateTicket: No CsNodeId defined. Finding node by senders mac.");
                        // OutgoingSenderMAC is a field separate from SenderMAC and MACAddress;
                        // each lookup stage reads its own field.
                        var node = AddinsUtils.GetNodeByMac(connection, transaction, message.OutgoingSenderMAC);
                        if (node != null)
                            csNodeId = node.intCsNodeId;
                    }
                    else
                    {
                        Log.Trace("CreateTicket: Using provided cXSnodeId {CsNodeId}", message.OutputCsNodeId);
                        // int.Parse throws a FormatException for non-numeric text, and the generic
                        // catch below logs it and rethrows.
                        csNodeId = int.Parse(message.OutputCsNodeId);
                    }

                    tNode csNode = null;
                    // The asset is linked only when the requester holds the PermissionDeletNode
                    // rough right on this ticket record. Otherwise csNode stays null, and the node
                    // update, the node labels and the node tags are all skipped.
                    if (_personRepository.HaveRoughRight(
                        personId: (int)requesterPerson.intPersonId,
                        right: RoughRight.PermissionDeletNode.RoughRightId,
                        link: null,
                        element: tHdTicket.TableId,
                        childObject: null,
                        recordId: ticket.iHdTicketId
                        ))
                    {
                        Log.Trace("CreateTicket: Requester ({RequesterPersonId}) has the right ({RoughRight}) to create new csNode. Trying to get node by cxsnode id {CsNodeId}.",
                            requesterPerson.intPersonId, RoughRight.PermissionDeletNode.RoughRightId, csNodeId);
                        // Добавим к заявкам актив
                        csNode = (tNode)_sdService.GetNode(csNodeId, ContextUtil.PersonId);
                        // When csNodeId yields no node, the MACAddress field is tried next;
                        // GetNodeIdByMac returning 0 means no match, and csNode stays null.
                        if (csNode == null)
                        {
                            Log.Trace("CreateTicket: CsNode not found by cxsnode id {CsNodeId}. Trying to get csNode by MAC {MacAddress}.",
                                csNodeId, message.MACAddress);
                            //Шукаємо за Node або ПОЛЬОВИЙ параметр MACAddress
                            int nodeId = AddinsUtils.GetNodeIdByMac(connection, transaction, message.MACAddress);

                            if (nodeId == 0)
                                Log.Trace("CreateTicket: CsNode not found by MAC {MacAddress}.", message.MACAddress);
                            else
                                csNode = (tNode)_sdService.GetNode(nodeId, ContextUtil.PersonId);
                        }
                    }

                    // The link is written both to the row and to the in-memory ticket, so AssetId
                    // in the returned result reflects it.
                    if (csNode != null)
                    {
                        var strSql = "update [dbo].[tHdticket] set liHdTicketHdCsNodeId = @liHdTicketHdCsNodeId where iHdticketid = @iHdticketid";
                        connection.Execute(strSql, new { liHdTicketHdCsNodeId = csNode.intNodeId, iHdticketid = ticket.iHdTicketId }, transaction: transaction);
                        ticket.liHdTicketHdCsNodeId = csNode.intNodeId;
                        Log.Debug("CreateTicket: Ticket {TicketId} updated with csnode {NodeId}.", ticket.iHdTicketId, csNode.intNodeId);
                    }

                    Log.Trace("CreateTicket: Trying finding tenants. Checking outlook webhook is enabled.");
                    // Tenant stamping runs only when the incoming webhook setting is off and
                    // OutputCsNodeId is not null. It uses csNodeId, so a node found only through
                    // the MAC fallback is not used here.
                    if (!TenantIndentifiersSettings.MSIncommingWebHookIsEnabled && message.OutputCsNodeId != null)
                    {
                        Log.Trace("CreateTicket: tenant webhook is not enabled. Trying to find tenant from CsNode.");

                        var query = $"SELECT top 1 CsNodeId FROM tblNode WHERE intNodeId = @intNodeId";
                        // tblNode.CsNodeId maps the asset node to its computer record. Null means
                        // the node has no computer record or no row matches, as when csNodeId is
                        // 0.
                        var cxsnodeId = connection.QueryFirstOrDefault<int?>(query, new { intNodeId = csNodeId }, transaction: transaction);

                        if (cxsnodeId != null)
                        {
                            Log.Debug("CreateTicket: skipping this step for technical tickets (without act) only");


                            // The identity is searched by the computer id in the CxsNode scope
                            // with no tenant filter. A null identity leaves the ticket's tenant
                            // and customer columns untouched.
                            var identity = new TenantService().TryFindIdentity(associatedEntityId: cxsnodeId, scope: EntityScope.CxsNode, tenantId: null);

                            Log.Trace("CreateTicket: Found identity {TenantId} and {CustomerId} for tenant {Name} cxsnode {CxsNodeId} and outlook csnode {NodeId}",
                                identity?.TenantId, identity?.CustomerId, identity?.TenantName, cxsnodeId, csNode?.intNodeId);
                            if (identity != null)
                            {
                                Log.Trace("CreateTicket: Found identity {TenantId} and {CustomerId} for tenant {Name} cxsnode {CxsNodeId} and outlook csnode {NodeId}",
                                    identity.TenantId, identity.CustomerId, identity.TenantName, cxsnodeId, csNode?.intNodeId);

                                // Tenant and customer ids go straight to the row by UPDATE; the
                                // in-memory ticket object is not changed.
                                query = @"UPDATE [dbo].[tHdticket] set sTenantId = @sTenantId, sCustomerId = @sCustomerId where iHdticketid = @iHdticketid";
                                var result = connection.Execute(query, new { sTenantId = identity.TenantId, sCustomerId = identity.CustomerId, iHdticketid = ticket.iHdTicketId }, transaction: transaction);
                                Log.Debug("CreateTicket: Updated tenant for ticket. Res: {Result}", result);
                            }
                        }
                        else
                        {
                            Log.Trace("CreateTicket: Cxsnodeid not found for outlook cSNodeId {CsNodeId}", csNode?.intNodeId);
                        }
                    }

                    if (ticket?.iHdTicketId != null)
                    {
                        Log.Trace("CreateTicket: Trying to save tags");
                        // Tags use the add-in prefix and color, and labels use a prefix and color
                        // derived from ProductCategory; both carry the add-in source.
                        if (message.Tags?.Count > 0)
                        {
                            foreach (var tag in message.Tags)
                            {
                                LabelingHelper.ParseAndCreateTicketLabelingState(
                                    (int)ticket.iHdTicketId,
                                    tag.Name,
                                    LabelingHelper.GetAddInTagPrefix(),
                                    LabelingHelper.GetAddInTagColor(),
                                    LabelingHelper.GetAddInTagSource());
                            }
                        }

                        Log.Trace("CreateTicket: Trying to save labeling");
                        if (message.Labeling?.Count > 0)
                        {
                            foreach (var labeling in message.Labeling)
                            {
                                // Prefix and color depend only on ProductCategory, so every label
                                // in this loop gets the same pair.
                                var prefix = LabelingHelper.ORGLabelPrefixes(message.ProductCategory);
                                var color = LabelingHelper.ORGLabelColor(message.ProductCategory);

                                LabelingHelper.ParseAndCreateTicketLabelingState(
                                    (int)ticket.iHdTicketId,
                                    labeling,
                                    prefix,
                                    color,
                                    LabelingHelper.GetAddInTagSource());
                            }
                        }
                    }

                    // The same labels, and below the same tags, are copied to the linked node, but
                    // only when a node was linked above.
                    if (csNode?.intNodeId != null)
                    {
                        Log.Trace("CreateTicket: Trying to save labeling for csNode");
                        if (message.Labeling?.Count > 0)
                        {
                            foreach (var labeling in message.Labeling)
                            {
                                var prefix = LabelingHelper.ORGLabelPrefixes(message.ProductCategory);
                                var color = LabelingHelper.ORGLabelColor(message.ProductCategory);

                                LabelingHelper.ParseAndCreateNodeLabelingState(
                                    (int)csNode.intNodeId,
                                    labeling,
                                    prefix,
                                    color,
                                    LabelingHelper.GetAddInTagSource());
                            }
                        }
                    }


                    if (csNode?.intNodeId != null)
                    {
                        if (message.Tags?.Count > 0)
                        {
                            Log.Trace("CreateTicket: Trying to save tags for asset");
                            foreach (var tag in message.Tags)
                            {
                                LabelingHelper.ParseAndCreateNodeLabelingState(
                                    (int)csNode.intNodeId,
                                    tag.Name,
                                    LabelingHelper.GetAddInTagPrefix(),
                                    LabelingHelper.GetAddInTagColor(),
                                    LabelingHelper.GetAddInTagSource());
                            }
                        }
                    }


                    // Commit is the last database step, and any exception thrown above prevents
                    // it.
                    scope.Commit();
                    Log.Debug("CreateTicket: Ticket created successfully");


                    // TicketId is parsed from the id's string form, and TicketNumber is taken from
                    // the ticket object after Create.
                    return new CreateTicketResult()
                    {
                        TicketId = int.Parse(ticket.iHdTicketId.ToString()),
                        TicketNumber = ticket.sHdTicketRef,
                        AssetId = ticket.liHdTicketHdCsNodeId,
                    };
                }
                catch (InvalidEmailAddressException ex)
                {
                    // An InvalidEmailAddressException is replaced by an APIException with a
                    // message about valid sender and participant addresses; the original goes only
                    // to the log.
                    Log.Warn(ex, "Invalid email address");
                    throw new APIException("Unable to create ticket. Make sure the sender and participant email address is valid.");
                }
                catch (Exception ex)
                {
                    // Any other exception is logged as a warning and rethrown with its type and
                    // stack unchanged.
                    Log.Warn(ex, "Error while creating ticket");
                    throw;
                }
            }
        }

        /// <summary>
        /// Adds people to an existing ticket as notes authored by the resolved sender. When no
        /// participants are listed, the sender is added as a watcher. The closing summary log is
        /// written only after every note call succeeds.
        /// </summary>
        public void AddParticipants(AddParticipantsRequest model)
        {
            try
            {
                // The scope supplies connection and transaction only to the GetPerson lookups;
                // Add_Note is called without them.
                using var scope = MimerexContext.GetConnectionScope();
                var ticket_id = model.TicketId;

                Log.Debug("AddParticipants: ticketId {TicketId}", ticket_id);

                // The sender must resolve through GetPerson, which includes the tenant-rights
                // check, or the call fails before any note is written.
                var Sender_Person = GetPerson(scope.Connection, scope.Transaction, model.From.EmailAddress, model.From.Name);
                if (Sender_Person == null)
                    throw new APIException(ErrorCode.InvalidRequest, "Sender not found.");

                // The no-participant branch requires Cc and Bcc to be empty lists rather than
                // null. With Cc null, Bcc empty and no recipients, the test is false, the else
                // branch runs, and nothing is added.
                if (model.Participants.Cc?.Count == 0 &&
                    model.Participants.Bcc?.Count == 0 &&
                    model.Participants.Recipient == null && model.Participants.Recipients == null)
                {
                    Log.Trace("AddParticipants: user not specified. adding currentPerson  {CurrentPersonId}", ContextUtil.PersonId);
                    // The sender is both the watcher being added and the note's author.
                    var note_participant = new NoteParticipant();
                    note_participant.AddWatcher(Sender_Person.intPersonId);
                    // добавим в заявку пользователя
                    Add_Note(note_participant, ticket_id, Sender_Person.intPersonId);
                }
                else
                {
                    // Если выбраны пользователи
                    Log.Trace("AddParticipants: Trying to create notes by cc and bcc");
                    // Each found Cc or Bcc person gets a separate watcher note, so three found
                    // addresses mean three Add_Note calls.
                    if (model.Participants.Cc?.Count > 0 || model.Participants.Bcc?.Count > 0)
                    {
                        if (model.Participants.Cc?.Count > 0)
                        {
                            foreach (var participant in model.Participants.Cc)
                            {
                                // Добавляем пользователя к заявке, если его еще нет
                                var cc_person = GetPerson(scope.Connection, scope.Transaction, participant.EmailAddress, participant.Name);
                                if (cc_person != null)
                                {
                                    Log.Debug("AddParticipants: Adding watcher user PersonId: {CCPersonId}", cc_person.intPersonId);

                                    var note_participant = new NoteParticipant();
                                    note_participant.AddWatcher(cc_person.intPersonId);
                                    // добавим в заявку пользователя
                                    Add_Note(note_participant, ticket_id, Sender_Person.intPersonId);
                                }
                                else
                                {
                                    Log.Info("AddParticipants: cc tPerson not found.");
                                }
                            }
                        }

                        if (model.Participants.Bcc?.Count > 0)
                        {
                            foreach (var participant in model.Participants.Bcc)
                            {
                                // Добавляем пользователя к заявке, если его еще нет
                                var bcc_person = GetPerson(scope.Connection, scope.Transaction, participant.EmailAddress, participant.Name);
                                if (bcc_person != null)
                                {
                                    Log.Debug("AddParticipants: Adding watcher user PersonId: {BCCPersonId}", bcc_person.intPersonId);

                                    var note_participant = new NoteParticipant();
                                    note_participant.AddWatcher(bcc_person.intPersonId);
                                    // добавим в заявку пользователя
                                    Add_Note(note_participant, ticket_id, Sender_Person.intPersonId);
                                }
                                else
                                {
                                    Log.Info("AddParticipants: bcc tPerson not found.");
                                }
                            }
                        }
                    }

                    // Recipient and Recipients are merged into one list, and each found person
                    // gets an assignment note.
                    if (model.Participants.Recipient != null || model.Participants.Recipients?.Count > 0)
                    {
                        var users = new List<AddinsUserInfo> { };
                        if (model.Participants.Recipient != null)
                            users.Add(model.Participants.Recipient);
                        if (model.Participants.Recipients != null)
                            users.AddRange(model.Participants.Recipients);

                        foreach (var participant in users)
                        {
                            Log.Trace("AddParticipants: participant {EmailAddress}...", participant.EmailAddress);
                            // Добавляем пользователя к заявке, если его еще нет
                            var assignment_person = GetPerson(scope.Connection, scope.Transaction, participant.EmailAddress, participant.Name);
                            if (assignment_person != null)
                            {
                                var note_assignment = new NoteAssignment();
                                // The assignment note carries no message text.
                                note_assignment.AssignmentMessage = "";

                                // Targets hold the person id plus, when GetGroupByPerson returns
                                // one, that group's id; person 42 in group 7 gives targets [42,
                                // 7].
                                note_assignment.AssignmentTargets = new List<int>() { (int)assignment_person.intPersonId };
                                var users_group = _personService.GetGroupByPerson((int)assignment_person.intPersonId);
                                if (users_group != null)
                                {
                                    Log.Debug("AddParticipants: Adding assignmen Group {IntGroupId}", users_group.intGroupId);
                                    note_assignment.AssignmentTargets.Add((int)users_group.intGroupId);
                                }

                                // Добавляем пользователя в ответственные
                                note_assignment.AddAssignment(assignment_person.intPersonId, false);

                                // добавим в заявку 
                                Add_Note(note_assignment, ticket_id, Sender_Person.intPersonId);
                            }
                            else
                            {
                                Log.Info("AddParticipants: recipient tPerson not found.");
                            }
                        }
                    }
                }

                // The Recipient object itself is logged, not its address.
                Log.Debug("AddParticipants: Cc {CCCount}; Bcc {BCCCount}; Recipient {Recipient}; Recipients {RecipientsCount}",
                    model.Participants.Cc?.Count, model.Participants.Bcc?.Count,
                    model.Participants.Recipient, model.Participants.Recipients?.Count);
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "AddParticipants: Error while creating ticket");
                throw;
            }
        }


        #endregion

        #region PrivateMethods

        /// <summary>
        /// Loads the full tPerson row for ContextUtil.PersonId on the given transaction, and
        /// returns null when no row matches.
        /// </summary>
        private tPerson GetCurrentPerson(System.Data.IDbConnection connection, System.Data.IDbTransaction transaction)
        {
            var query = "SELECT TOP 1 Person.* FROM [dbo].[tPerson] as Person WHERE [Person].intPersonId = @intPersonId";
            tPerson person = connection.Query<tPerson>(query, new { intPersonId = ContextUtil.PersonId }, transaction: transaction).FirstOrDefault();
            return person;
        }

        /// <summary>
        /// Input that contains six hex pairs joined by ':' or '-', such as 00-1A-2B-3C-4D-5E, is
        /// matched against sNodeMac1; any other text is matched against sCsNodeCname. The pattern
        /// is unanchored, so a MAC anywhere inside the text counts.
        /// </summary>
        private tCsNode GetCsNode(System.Data.IDbConnection connection, System.Data.IDbTransaction transaction, string macAddress)
        {
            Log.Trace("GetCsNode: Getting csnode by {MacAddress}.", macAddress);
            var isMac = new Regex("([0-9a-fA-F]{2}[:-]){5}[0-9a-fA-F]{2}").IsMatch(macAddress);
            Log.Trace("GetCsNode: Input is mac {IsMac}", isMac);
            var column = isMac ? "sNodeMac1" : "sCsNodeCname";
            var sql = $"select Top 1 CxsNode.[intCsNodeId] from [tblCsNode] as CxsNode where CxsNode.{column} = @MAC";
            // When several nodes share the value, the query has no ORDER BY, so it does not fix
            // which one TOP 1 returns.
            int? intCsNodeId = connection.QueryFirstOrDefault<int?>(sql, new { MAC = macAddress }, transaction: transaction);

            if (intCsNodeId != null)
            {
                Log.Trace("GetCsNode: Csnode id found: {CsNodeId}. Getting full CsNode by id.", intCsNodeId);

                // The first query only resolves an id; this second one loads all columns for that
                // id.
                sql = "select CxsNode.* from [tblCsNode] as CxsNode where CxsNode.intCsNodeId = @intCsNodeId";
                var csNode = connection.Query<tCsNode>(sql, new { intCsNodeId = intCsNodeId }, transaction: transaction).FirstOrDefault();
                return csNode;
            }

            return null;
        }

        

        /// <summary>
        /// Returns a person only if one is found by email or full name and
        /// GetPersonWithTentantRights also returns that person; in every other case it returns
        /// null.
        /// </summary>
        private tPerson GetPerson(System.Data.IDbConnection connection, System.Data.IDbTransaction transaction, string email, string fullName)
        {
            Log.Trace("GetPerson: Getting person by email {Email} and name {FullName}.", email, fullName);
            // Пробуем по email
            var query = "SELECT TOP 1 Person.* FROM [tPerson] as Person WHERE [Person].strPersonEmail = @Email";
            // Email is matched exactly first, and a person found by email is not rechecked by
            // name.
            tPerson person = connection.Query<tPerson>(query, new { Email = email }, transaction: transaction).FirstOrDefault();

            if (person == null)
            {
                Log.Trace("GetPerson: Person not found by email {Email}, trying by FirstName LastName {FullName}", email, fullName);

                // Пробуем по полному имени
                query = "SELECT TOP 1 Person.* FROM [tPerson] as Person WHERE ([Person].sPersonName + ' ' + [Person].sPersonLastName) = @Fullname";
                // The name match joins sPersonName, one space and sPersonLastName; sPersonName
                // 'First' with sPersonLastName 'Last' matches the fullName 'First Last'.
                person = connection.Query<tPerson>(query, new { Fullname = fullName }, transaction: transaction).FirstOrDefault();
            }

            if (person != null)
            {
                Log.Debug("GetPerson: Person found: {PersonId}", person.intPersonId);

                Log.Trace("GetPerson: Trying getting person with TenantRights");
                // A person who is found but has no tenant-rights result is treated as not found
                // and falls through to the not-found log.
                var personWithTena = _personService.GetPersonWithTentantRights((int)person.intPersonId);
                if (personWithTena != null)
                {
                    Log.Debug("GetPerson: Person with rights found: {PersonId}", personWithTena.Person.intPersonId);
                    return personWithTena.Person;
                }
            }

            Log.Info("GetPerson: Person {Email} not found.", email);
            return null;
        }

        #endregion
    }
}
