/*
 * Declares approval item helpers: rendering the approver message for a step, computing an item's
 * start time from a nullable approval start, and loading a schema item.
 */
using Mimerex.API.Common.Model.Database;
using System;

namespace Mimerex.API.SD.Service.Interfaces
{
    public interface IApprovalItemService
    {
        string GetActualMessageForApproverForApprovalStep(int ticketId, int approvalItemId, int? personId, int localeId, bool showButtons = false, bool preserveButtonElements = false);
        DateTime GetApprovalItemStarted(int approvalItemId, DateTime? approvalStarted);
        tApprovalSchemaItem GetApprovalSchemaItemById(int approvalSchemaItemId);
    }
}
