using System;
using Mimerex.API.Common.Model;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.SD;
/// <summary>
/// Static entry points. Each call resolves IEnterApprovalService through ActionInvoker and
/// returns its result.
/// </summary>
public static class Approval
{
    public static int EnterBySchema(int ticketId, int schemaId, int? personId, HtmlTextModel approvalNotice, DateTime? approvalBegin, int? initialSchemaStep)
    {
        return ActionInvoker<IEnterApprovalService>.InvokeAction(Service => Service.EnterBySchema(ticketId, schemaId, personId, approvalNotice, approvalBegin, initialSchemaStep));
    }

    public static int EnterByPerson(int ticketId, int approverPersonId, double expirationHours, int? personId, HtmlTextModel approvalNotice, DateTime? approvalBegin)
    {
        return ActionInvoker<IEnterApprovalService>.InvokeAction(Service => Service.EnterByPerson(ticketId, approverPersonId, expirationHours, personId, approvalNotice, approvalBegin));
    }
}
