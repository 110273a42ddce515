using Mimerex.WebApp.Infrastructure.Data;
using Dapper;

namespace Mimerex.WebApp.Models.Nodes
{
    /// <summary>
    /// View model for the rights screen of one person or role. The grid filters by person when
    /// PersonId is above 0, otherwise by role.
    /// </summary>
    public class NodeSecurityModel
    {
        #region Properties

        public NodeSecurityGrid Grid { get; set; }

        /// <summary>
        /// Id zdroje uzlového práva
        /// </summary>
        public int PersonId { get; set; }
        /// <summary>
        /// Id zdroje uzlového práva
        /// </summary>
        public int RoleId { get; set; }
        /// <summary>
        /// Jméno zdroje uzlového práva
        /// </summary>
        public string Name { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// The grid is created here from the same ids, so changing PersonId or RoleId afterwards
        /// does not refilter it.
        /// </summary>
        public NodeSecurityModel(int personId, int roleId, string name)
        {
            this.PersonId = personId;
            this.RoleId = roleId;
            this.Name = name;
            Grid = new NodeSecurityGrid(personId, roleId);
        }
        #endregion
    }
}
