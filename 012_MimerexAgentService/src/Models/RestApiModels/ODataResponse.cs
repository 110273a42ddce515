/*
 * Base for server responses, holding the OData context, total count and next-page link metadata.
 */
using System.Runtime.Serialization;

namespace Mimerex.AgentService.Models.RestApiModels;

[DataContract]
public class ODataResponse
{
    [DataMember(Name = "@odata.context")]
    public string ODataContext { get; set; }

    [DataMember(Name = "@odata.count")]
    public int ODataCount { get; set; }

    [DataMember(Name = "@odata.nextLink")]
    public string ODataNextLink { get; set; }
}
