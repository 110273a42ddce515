using System.Collections.Generic;

namespace Mimerex.API.Common.Model;

public class AzureAISearchEntity
{
  public string Id { get; set; }
  public required int ModelId { get; set; }
  public required AzureAISearchEntityType EntityType { get; set; }
  public required int EntityId { get; set; }
  /// <summary>
  /// Directly use <see cref="IOpenAIServiceCallerService.GetEmbeddingsVectorForText"/> to build a vector for a document.
  /// </summary>
  public required IEnumerable<float> Vector { get; set; }
  /// <summary>
  /// In the case of Ticket, this is a TicketTypeId
  /// </summary>
  public int ServiceId { get; set; }
  public int ChunkId { get; set; }

  /// <summary>
  /// Call this after changing any part. For example, type 1, entity 42, chunk 0 and model 3 give
  /// "1_42_0_3".
  /// </summary>
  public void UpdateId()
  {
    Id = $"{(int)EntityType}_{EntityId}_{ChunkId}_{ModelId}";
  }
}
