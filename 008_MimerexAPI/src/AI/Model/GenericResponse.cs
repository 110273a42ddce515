namespace Mimerex.API.AI.Model;

/// <summary>
/// The part of a chat completion answer the assistant reads back from its raw JSON: the tokens
/// used, for the usage accounting.
/// </summary>
public class GenericResponse
{
    public UsageResponse Usage { get; set; }
}
