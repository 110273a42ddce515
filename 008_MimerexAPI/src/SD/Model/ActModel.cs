/*
 * Field bag describing one act on a ticket: who sent it to whom, when, its text, cost and mail
 * metadata. Its nullable members let a value be left unset.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Model;

internal class ActModel
{
    public tPerson FromPerson;
    public tPerson ToPerson;
    public tActKind.ActKind ActKind;
    public DateTime? Date;
    public tHdTicket Ticket;
    public string Subject;
    public HtmlTextModel Text;
    /// <summary>
    /// Travel time, work time, distance and the no-charge flag; CostModel.UpdateAct copies these
    /// onto the stored act row.
    /// </summary>
    public CostModel Cost;
    public ActOperation.ActOperationId? ActOperation;
    public bool? WaitingForUser;
    public byte? ActMarkId;
    public string ActTo;
    public string ActCc;
    public string MessageId;
    public string ActAutoSubmitted;
    public string ActSpamLevel;
    public string ActSpamStatus;
    public string ActCreatedByMachine;
    public int? ActCreatedByProcessId;
    public string SenderEmail;
    public bool? UserRead;
}
