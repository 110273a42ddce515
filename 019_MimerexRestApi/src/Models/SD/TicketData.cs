/*
 * Pair of strings serialized as item1 and item2. The constructor stores both values as given,
 * nulls included, and the public setters allow later change.
 */
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.SD
{

    [DataContract]
    public class TicketData
    {
        [DataMember(Name = "item1")]
        public string Item1 { get; set; }


        [DataMember(Name = "item2")]
        public string Item2 { get; set; }

        public TicketData(string item1, string item2)
        {
            Item1 = item1;
            Item2 = item2;
        }
    }
}
