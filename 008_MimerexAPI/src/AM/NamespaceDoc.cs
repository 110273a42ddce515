namespace Mimerex.API.AM;

/// <summary>
/// Provides a namespace-level placeholder for the <c>Mimerex.API.AM</c> namespace.
/// </summary>
/// <remarks>
/// The class is intentionally empty and serves no functional purpose.
/// </remarks>
class NamespaceDoc { }
