/*
 * Links one child node to one parent node by ID; both are plain ints, so an unset ID reads as 0.
 */
using Mimerex.API.Data.Representations.Configure;

namespace Mimerex.RestApi.Models.Query;

[DataContract]
public class NodeParent : QueryModelBase
{
    [DataMember(Name = nameof(NodeParentRepresentation.ChildNodeId))]
    public virtual int ChildNodeId { get; set; }

    [DataMember(Name = nameof(NodeParentRepresentation.ParentNodeId))]
    public virtual int ParentNodeId { get; set; }
}
