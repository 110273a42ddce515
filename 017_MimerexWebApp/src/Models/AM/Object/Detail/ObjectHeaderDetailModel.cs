/*
 * Header model for object details whose LoadTabs returns a new empty list whatever loadCustomTabs
 * is, so it supplies no tabs of its own.
 */
using System.Collections.Generic;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models.AM.Object.Detail
{
    public class ObjectHeaderDetailModel : DetailBaseHeaderModel
    {
        public string Type { get; set; }
        public bool DisableRelationsMap { get; set; }
        public DetailTabMode TabMode { get; set; }

        public override List<DetailBaseTabModel> LoadTabs(bool loadCustomTabs)
        {
            return new List<DetailBaseTabModel>();
        }
    }
}
