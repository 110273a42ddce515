using System;

namespace Mimerex.API.AI.Model;

/// <summary>
/// A ticket's stored embedding vectors (TicketEmbedding) and when each was computed. A ticket
/// without vectors has only its id.
/// </summary>
public class EntityVectors
{
    public int Id { get; set; }
    public float[] CommunicationVector { get; set; }
    public float[] FieldsVector { get; set; }
    public float[] ObjectsVector { get; set; }
    public DateTime? CommunicationTime { get; set; }
    public DateTime? FieldsTime { get; set; }
    public DateTime? ObjectsTime { get; set; }
}
