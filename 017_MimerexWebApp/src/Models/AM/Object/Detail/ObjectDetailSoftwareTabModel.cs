/*
 * Model for an object's software tab: sets the software partial view, can carry a ready grid and
 * the kind of object it lists, and offers a permission check for the current person.
 */
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Infrastructure;

namespace Mimerex.WebApp.Models.AM.Object.Detail
{
    public class ObjectDetailSoftwareTabModel : ObjectDetailBaseTabModel
    {
        public const string TabName = "software";
        public WebGrid Grid { get; set; }
        public SoftwareObjectType ObjectType { get; set; }

        public ObjectDetailSoftwareTabModel(int objectId) : base(objectId)
        {
            Path = "~/Views/AM/Object/Detail/_Software.cshtml";
        }

        /// <summary>
        /// Chains to the one-argument constructor first, so Path is set before the grid and object
        /// type are stored.
        /// </summary>
        public ObjectDetailSoftwareTabModel(int objectId, WebGrid grid, SoftwareObjectType objectType) : this(objectId)
        {
            Grid = grid;
            ObjectType = objectType;
        }

        /// <summary>
        /// ComputerSet equals User and Group equals Other, so a switch cannot list both names of
        /// one value as separate cases.
        /// </summary>
        public enum SoftwareObjectType
        {
            Computer = 1,
            User = 2,
            Other = 3,
            // The names the software tab service gives a user (class 7) and any other object.
            ComputerSet = User,
            Group = Other
        }

        /// <summary>
        /// Evaluated on every read. It passes the four global roles, combined into one flags value,
        /// with strict set to false, and if that fails it falls back to whether the person can read
        /// any licenses.
        /// </summary>
        public static bool Permissions =>
            PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.SoftwareManager | tPerson.GlobalRoles.AssetAdministrators | tPerson.GlobalRoles.AssetManagers | tPerson.GlobalRoles.HwAndSwDetectionsManagers, strict: false)
            || PersonPrincipal.CurrentPerson.UserCanReadAnyLicenses();
    }
}
