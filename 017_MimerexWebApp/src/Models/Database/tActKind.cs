using Dapper.Contrib.Extensions;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Mimerex.WebApp.Infrastructure.Data;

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

        // The act kinds the act forms offer.
        /// <summary>
        /// The stored act kinds by id; onlySelectable leaves out Notification, the kind only the
        /// system writes.
        /// </summary>
        public static IEnumerable<tActKind> GetAll(bool onlySelectable)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<tActKind>(
                    "SELECT iActKindId, sActKind FROM tActKind WHERE @all = 1 OR iActKindId <> @notification ORDER BY iActKindId",
                    new { all = onlySelectable ? 0 : 1, notification = (int)ActKind.Notification },
                    scope.Transaction).ToList();
            }
        }

        /// <summary>
        /// The kinds an act may be given, each named in sActKind by its localized name where the kind has one. With
        /// activateGroupById the act's own kind is in the list even where it is no selectable one,
        /// so the form can show it.
        /// </summary>
        public static IEnumerable<tActKind> GetAllAvailableActKindsForAct(bool activateGroupById, int actId)
        {
            var kinds = GetAll(true).ToList();
            if (activateGroupById)
            {
                var act = tAct.Get(actId);
                if (act?.liActKindId != null && kinds.All(k => k.iActKindId != act.liActKindId.Value))
                {
                    kinds.AddRange(GetAll(false).Where(k => k.iActKindId == act.liActKindId.Value));
                }
            }

            foreach (var kind in kinds.Where(k => System.Enum.IsDefined(typeof(ActKind), k.iActKindId)))
            {
                kind.sActKind = ActKindToString((ActKind)kind.iActKindId);
            }

            return kinds.OrderBy(k => k.iActKindId).ToList();
        }

    }
}
