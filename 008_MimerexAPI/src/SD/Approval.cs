/*
 * Forwards each call, with its arguments unchanged, to the enter-approval or approval service
 * through ActionInvoker, and adds no checks or logic of its own. Calls that start an approval go
 * to IEnterApprovalService, and calls that decide, cancel or read one go to IApprovalService.
 */
using System;
using System.Collections.Generic;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.SD;
/// <summary>
/// Static entry points. Each call resolves IEnterApprovalService (starting an approval) or
/// IApprovalService (deciding it) through ActionInvoker and returns its result.
/// </summary>
public static class Approval
{
    /// <summary>
    /// Starts the approval from a schema; a null initialSchemaStep or approvalBegin is passed to
    /// the service as it is.
    /// </summary>
    public static int EnterBySchema(int ticketId, int schemaId, int? personId, HtmlTextModel approvalNotice, DateTime? approvalBegin, int? initialSchemaStep)
    {
        return ActionInvoker<IEnterApprovalService>.InvokeAction(Service => Service.EnterBySchema(ticketId, schemaId, personId, approvalNotice, approvalBegin, initialSchemaStep));
    }

    /// <summary>
    /// Starts an approval by a single approver; expirationHours is a double, so fractions of an
    /// hour can be passed.
    /// </summary>
    public static int EnterByPerson(int ticketId, int approverPersonId, double expirationHours, int? personId, HtmlTextModel approvalNotice, DateTime? approvalBegin = null)
    {
        return ActionInvoker<IEnterApprovalService>.InvokeAction(Service => Service.EnterByPerson(ticketId, approverPersonId, expirationHours, personId, approvalNotice, approvalBegin));
    }

    /// <summary>
    /// Adds ad-hoc approvers to the ticket's approval.
    /// </summary>
    public static int AddApprovers(int ticketId, IEnumerable<int> approverIds, int? personId, HtmlTextModel approvalNotice, DateTime? approvalBegin = null)
    {
        // The approver ids are forwarded as the same enumerable, not copied.
        return ActionInvoker<IEnterApprovalService>.InvokeAction(Service => Service.AddApprovers(ticketId, approverIds, personId, approvalNotice, approvalBegin));
    }

    /// <summary>
    /// finishApproval ends the whole approval rather than one step.
    /// </summary>
    public static int Approve(int ticketId, HtmlTextModel message, int? personId = null, int? nextApprovalStep = null, bool finishApproval = false, bool ignoreRequiredColumns = false, bool ignoreRights = false)
    {
        // All optional flags default to false and personId to null, so a plain call is a
        // single-step approval with required-column and rights checks left to the service.
        return ActionInvoker<IApprovalService>.InvokeAction(Service => Service.Approve(ticketId, message, personId, nextApprovalStep, finishApproval, ignoreRequiredColumns, ignoreRights));
    }

    public static void Reject(int ticketId, HtmlTextModel statement, int? personId = null, bool ignoreRequiredColumns = false)
    {
        // Reject and Cancel return nothing; their outcome is known only from whether the service
        // throws.
        ActionInvoker<IApprovalService>.InvokeAction(Service => Service.Reject(ticketId, statement, personId, ignoreRequiredColumns));
    }

    public static void Cancel(int ticketId, bool ignoreRequiredColumns = false)
    {
        ActionInvoker<IApprovalService>.InvokeAction(Service => Service.Cancel(ticketId, ignoreRequiredColumns));
    }

    public static void CancelItems(int ticketId, IEnumerable<int> approvalItemIds)
    {
        // Cancels only the listed items, in contrast to Cancel, which takes just the ticket id.
        ActionInvoker<IApprovalService>.InvokeAction(Service => Service.CancelItems(ticketId, approvalItemIds));
    }

    public static IEnumerable<tHdTicketApprovalItem> GetCurrentApprovalItems(int ticketId)
    {
        // The items come back as the enumerable the service produces, with no copy made here.
        return ActionInvoker<IApprovalService>.InvokeAction(Service => Service.GetCurrentApprovalItems(ticketId));
    }
}
