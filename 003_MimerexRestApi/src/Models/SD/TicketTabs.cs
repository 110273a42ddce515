/*
 * Holds a tab's display name and numeric id, both set through the constructor.
 */
using System.Runtime.Serialization;

namespace Mimerex.Rest.Api.Models.SD
{
    [DataContract]
    public class TicketTabs
    {
        #region Properties

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "id")]
        public int Id { get; set; }

        /// <summary>
        /// The only constructor. The parameters name and id match the wire names, which lets
        /// Newtonsoft bind deserialized JSON through it.
        /// </summary>
        public TicketTabs(string name, int id)
        {
            this.Name = name;
            this.Id = id;
        }

        #endregion
    }
}
