namespace Mimerex.WebApp.Infrastructure.CompletionProvider.Api;

/// <summary>
/// Represents a method signature, returned back to a frontend.
/// </summary>
public class SignatureHelpResult : IResponse
{
    /// <summary>
    /// An array of signatures.
    /// </summary>
    public Signatures[]? Signatures { get; set; }
    /// <summary>
    /// Index of the active parameter.
    /// </summary>
    public int ActiveParameter { get; set; }
    /// <summary>
    /// Index of the method overload that should be considered.
    /// </summary>
    public int ActiveSignature { get; set; }

    /// <summary>
    /// ActiveParameter and ActiveSignature start at 0, the first entry, until set. Signatures stays
    /// null unless assigned, so consumers must allow for a missing array.
    /// </summary>
    public SignatureHelpResult() { }
}

/// <summary>
/// Class representing an array of signatures. Each item should contain a method and its parameters.
/// </summary>
public class Signatures
{
    /// <summary>
    /// Signature name.
    /// </summary>
    public string Label { get; set; }
    /// <summary>
    /// A human readable documentation (markdown).
    /// </summary>
    public string Documentation { get; set; }
    /// <summary>
    /// Array containing all method parameters.
    /// </summary>
    public Parameter[]? Parameters { get; set; }
}

/// <summary>
/// Class representing a method parameter.
/// </summary>
public class Parameter
{
    /// <summary>
    /// A label of the parameter.
    /// </summary>
    public string Label { get; set; }
    /// <summary>
    /// A human readable documentation (markdown).
    /// </summary>
    public string? Documentation { get; set; }
}
