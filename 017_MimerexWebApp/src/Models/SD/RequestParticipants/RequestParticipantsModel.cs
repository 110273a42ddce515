/*
 * Loads a ticket's display name and current participants on construction, then reconciles them
 * with a comma-separated id list: ids not yet present are added and present ids absent from the
 * list are removed, both through TicketParticipant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.SD;
using Mimerex.WebApp.Mappers.Common;
using Mimerex.WebApp.Models.Database;

namespace Mimerex.WebApp.Models.SD.RequestParticipants;

public class RequestParticipantsModel
{
    public int TicketId { get; set; }
    public string FullTicketName { get; set; }
    public List<int> RequestParticipantIds;
    public IEnumerable<RequestParticipantsCollectionViewModel> RequestParticipants;
        
    public RequestParticipantsModel(int ticketId)
    {
        this.TicketId = ticketId;
            
        var ticket = tHdTicket.Get(ticketId);
        FullTicketName = ticket.sHdTicket + " (" + ticket.sHdTicketMessageTag + ")";
        GetRequestParticipants();            
    }
        
    private void GetRequestParticipants()
    {
        RequestParticipants = PersonMapper.ToRequestParticipantsCollectionViewModelList(TicketParticipant.Get(TicketId));
    }
        
    public void UpdateRequestParticipants(string requestParticipantIds)
    {
        IEnumerable<int> ids = Enumerable.Empty<int>();
        if (!string.IsNullOrEmpty(requestParticipantIds))
        {
            // Each entry goes through int.Parse, so an empty segment as in "1,,2" or a non-numeric
            // one throws FormatException, while surrounding spaces are accepted; a null or empty
            // string removes every current participant.
            ids = requestParticipantIds.Split(',').Select(id => int.Parse(id));
        }

        // Compares against the participants loaded in the constructor, not a fresh read. Example:
        // current {1, 2} and input "2,3" insert 3 and delete 1.
        IEnumerable<int> participantIds = RequestParticipants.Select(p => p.iPersonId);

        IEnumerable<int> idsToInsert = ids.Except(participantIds);
        IEnumerable<int> idsToDelete = participantIds.Except(ids);

        if (idsToInsert.Any())
            TicketParticipant.Add(this.TicketId, idsToInsert);

        if (idsToDelete.Any())
            TicketParticipant.Remove(this.TicketId, idsToDelete);
    }
}

public class RequestParticipantsCollectionViewModel
{
    public string sPerson { get; set; }
    public int iPersonId { get; set; }
}
