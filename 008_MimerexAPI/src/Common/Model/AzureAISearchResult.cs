/*
 * Pairs a search entity with similarity and score; ToString tolerates a null Document, and a
 * Similarity of 87.46 prints as "87.5%".
 */
namespace Mimerex.API.Common.Model;

public class AzureAISearchResult
{
  public AzureAISearchEntity Document { get; set; }
  public double Similarity { get; set; }
  public double Score { get; set; }
  public override string ToString() => $"{Document?.EntityType}:{Document?.EntityId} ~ {Similarity:0.0}%";
}
