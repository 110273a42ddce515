using Mimerex.RestApi.Models.SD;

namespace Mimerex.RestApi.Infrastructure.Helpers
{
    public static partial class ODataHelper
    {
        /// <summary>
        /// The $select naming the given custom items ("customItems/a,customItems/b").
        /// </summary>
        public static string GenerateODataSelectForCustomFields(CustomItemWrapper customItems)
        {
            return string.Join(",", (customItems.CustomItems ?? new Dictionary<string, object>()).Keys.Select(k => "customItems/" + k));
        }
    }
}
