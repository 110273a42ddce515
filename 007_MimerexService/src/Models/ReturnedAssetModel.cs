/*
 * Data for a node returned from a person, with that person's email, the author's id and a
 * non-nullable change date; all are required.
 */
namespace Mimerex.Service.Models;
public class ReturnedAssetModel
{
    public required int Id { get; set; }
    public required int NodeId { get; set; }
    public required string NodeName { get; set; }
    public required int FromPersonId { get; set; }
    public required string FromPersonEmail { get; set; }
    public required int AuthorPersonId { get; set; }
    public required DateTime ChangeDate { get; set; }

}
