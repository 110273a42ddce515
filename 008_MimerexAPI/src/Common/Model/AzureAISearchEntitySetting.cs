/*
 * Carries a model id, an optional entity type and service id, a Top count, an optional similarity
 * percentage and a float vector.
 */
namespace Mimerex.API.Common.Model;

public class AzureAISearchEntitySetting
{
  public int ModelId { get; set; }
  public AzureAISearchEntityType? EntityType { get; set; }
  public int? ServiceId { get; set; }
  public int Top { get; set; }
  public double? SimilarityPercent { get; set; }
  public float[] Vector { get; set; }
}
