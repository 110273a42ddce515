using Dapper.Contrib.Extensions;

namespace Mimerex.WebApp.Models.Database
{
    /// <summary>
    /// The web app's act kind: the tActKind row of 008 with the name the web app shows for a kind.
    /// </summary>
    [Table("dbo.tActKind")]
    public partial class tActKind : API.Common.Model.Database.tActKind
    {
        [ExplicitKey]
        public virtual int iActKindId { get; set; }
        public virtual string sActKind { get; set; }

        /// <summary>
        /// The localized name of the kind (the resource named after the enum member), else the member's name.
        /// </summary>
        public static string ActKindToString(ActKind? kind)
        {
            if (kind == null)
                return string.Empty;
            return Resources.Localization.ResourceManager.GetString(kind.Value.ToString()) ?? kind.Value.ToString();
        }
    }
}
