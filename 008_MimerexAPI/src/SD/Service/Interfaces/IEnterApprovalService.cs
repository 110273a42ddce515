/*
 * Declares three ways to start approval on a ticket: from a schema, from a single approver with an
 * expiration in hours, or by adding approvers. Each returns an int. approvalBegin is optional in
 * the first two but required, though nullable, in AddApprovers.
 */
using System;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Service.Interfaces
{
    internal interface IEnterApprovalService
    {
        int EnterBySchema(int ticketId, int schemaId, int? personId, HtmlTextModel approvalNotice, DateTime? approvalBegin = null, int? initialSchemaStep = null, bool ignoreRights = false);
        int EnterByPerson(int ticketId, int approverPersonId, double expirationHours, int? personId, HtmlTextModel approvalNotice, DateTime? approvalBegin = null, bool ignoreRights = false, bool isSystemUpdated = false);
        int AddApprovers(int ticketId, System.Collections.Generic.IEnumerable<int> approverIds, int? personId, HtmlTextModel approvalNotice, DateTime? approvalBegin);
    }
}
