/*
 * View model for one node tile: it stores ids, names and an icon, and derives truncated display
 * names and a tile colour taken from the system accent colour.
 */
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure.Sass;
using Mimerex.API.Utils;

namespace Mimerex.WebApp.Models
{
    public class NodeTilesListItem
    {
        public int NodeId { get; set; }

        public string NodeName { get; set; }

        public string ClassName { get; set; }

        public int? IconId { get; set; }

        public bool UseRights { get; set; }

        public string TileColorHexaString { get; set; }

        public bool IsUser { get; set; }

        [IgnoreAttribute]
        public string NodeNameShortened
        {
            get {
                // Names over 15 characters keep their first 15 characters plus "...", so a
                // 20-character name shows as 18 characters.
                if (this.NodeName.Length > 15)
                    return NodeName.Substring(0, 15) + "...";
                return NodeName;
            }
        }

        [IgnoreAttribute]
        public string ClassNameShortened
        {
            get
            {
                // A null ClassName does not compare as greater than 15, so null is returned
                // unchanged.
                if (this.ClassName?.Length > 15)
                    return ClassName.Substring(0, 15) + "...";
                return ClassName;
            }
        }

        public NodeTilesListItem(int nodeId, string nodeName, string className, int classId, int? iconId, bool useRights = true)
        {
            NodeId = nodeId;
            NodeName = nodeName;
            ClassName = className;
            IconId = iconId;
            // Only class id 7 marks the tile as a user.
            IsUser = classId == 7;

            TileColorHexaString = StringLib.GetColorWihtoutHashtag(CustomSassImport.MimerexSystemAccentColor);
            UseRights = useRights;
        }
    }
}
