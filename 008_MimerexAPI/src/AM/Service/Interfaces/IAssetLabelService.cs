/*
 * Internal label service that produces labels keyed by int, splits a combined preview string into
 * that same dictionary shape and joins such a dictionary back into one string.
 */
using Mimerex.API.AM.Model.Print;

namespace Mimerex.API.AM.Service.Interfaces
{
    internal interface IAssetLabelService
    {
        Dictionary<int, string> GenerateLabels(ObjectsPrintModel model, string htmlTemplate, IEnumerable<int> nodeIds, Dictionary<string, string> modelData);
        Dictionary<int, string> SeparateLabels(string htmlPreview);
        string JoinLabels(Dictionary<int, string> labelDict, bool isNewlyGeneratedLabels);
    }
}
