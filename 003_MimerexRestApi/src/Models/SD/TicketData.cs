/*
 * Holds a plain pair of strings, with both values set through the constructor.
 */
using System.Runtime.Serialization;

namespace Mimerex.Rest.Api.Models.SD
{
    [DataContract]
    public class TicketData
    {
        /// <summary>
        /// The only constructor. Its parameter names match the member names item1 and item2, which
        /// lets Newtonsoft bind JSON through it when there is no parameterless constructor.
        /// </summary>
        public TicketData(string item1, string item2)
        {
            Item1 = item1;
            Item2 = item2;
        }

        #region Properties

        [DataMember(Name = "item1")]
        public string Item1 { get; set; }

        [DataMember(Name = "item2")]
        public string Item2 { get; set; }

        #endregion
    }
}
