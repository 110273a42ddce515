namespace Mimerex.API.SD.Repository.Interfaces
{
    /// <summary>
    /// Represents repository handling database layer of <see cref="TicketRelationType"/> objects
    /// </summary>
    public interface ITicketRelationTypeRepository
    {
        /// <summary>
        /// Determines whether specified relation type exists in database.
        /// </summary>
        /// <param name="id">Relation type id</param>
        /// <returns>True if relation type exists</returns>
        bool Exists(int id);
    }
}
