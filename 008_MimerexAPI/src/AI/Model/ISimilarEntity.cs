/*
 * Common shape for search results: an id, an optional similarity score and three vectors held as
 * strings.
 */
namespace Mimerex.API.AI.Model;

public interface ISimilarEntity
{
    int Id { get; set; }

    double? Similarity { get; set; }

    string CommunicationVector { get; set; }

    string FieldsVector { get; set; }

    string ObjectsVector { get; set; }
}
