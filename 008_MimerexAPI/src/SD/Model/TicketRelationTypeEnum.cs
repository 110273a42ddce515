namespace Mimerex.API.SD.Model
{
    /// <summary>
    /// Ticket relation types by id (TicketRelation.TicketRelationTypeId). Parent is 2: the grids
    /// count the end ticket of a type-2 relation as the begin ticket's child. No file gives the id
    /// of Sub (the begin ticket is a sub-ticket of the end ticket); 3 is a placeholder.
    /// </summary>
    public enum TicketRelationTypeEnum
    {
        Parent = 2,
        Sub = 3
    }
}
