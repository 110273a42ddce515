namespace Mimerex.WebApp.Models.Database
{
    /// <summary>
    /// An object row (tblNode) as the web app's object repository reads it: the columns with the
    /// class name in the person's language and the relation-field alert the query works out.
    /// </summary>
    public class Node : Mimerex.API.Common.Model.Database.tblNode
    {
        public string LocalizedClassName { get; set; }
        public bool RequiredRelationFieldAlert { get; set; }
        public bool RequiredPropertyAlert { get; set; }
        public bool ImportDuplicateAlert { get; set; }
        public string AssetLabelHtml { get; set; }
        public bool IsHidden { get; set; }
    }
}
