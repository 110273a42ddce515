namespace Mimerex.API.SD.Model
{
    /// <summary>
    /// Ids of the system ticket relation types (TicketRelationType.id) that the code creates.
    /// </summary>
    public static class TicketRelationTypes
    {
        public const int Precedes = 20;
    }
}
