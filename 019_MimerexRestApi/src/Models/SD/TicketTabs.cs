/*
 * Name and id of one ticket tab. The constructor assigns both as given, and the setters stay
 * public for later change.
 */
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.SD
{

    [DataContract]
    public class TicketTabs
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }


        [DataMember(Name = "id")]
        public int Id { get; set; }

        public TicketTabs(string name, int id)
        {
            Name = name;
            Id = id;
        }
    }
}
