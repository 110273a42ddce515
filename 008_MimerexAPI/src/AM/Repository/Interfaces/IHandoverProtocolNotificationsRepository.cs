/*
 * Reads handover-protocol notifications to send and team recipients as tPerson rows, adds
 * TransferConfirmAlert records, and reads the alert configuration; GetConfig is the only
 * synchronous member.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mimerex.API.AM.Repository.Interfaces;

internal interface IHandoverProtocolNotificationsRepository
{
    Task<IEnumerable<HandoverProtocolNotification>> GetNotificationsToSend();
    Task AddAsync(TransferConfirmAlert transferConfirmAlert);
    Task<IEnumerable<tPerson>> GetTeamRecipients();
    TransferConfirmAlertConfig GetConfig();
}
