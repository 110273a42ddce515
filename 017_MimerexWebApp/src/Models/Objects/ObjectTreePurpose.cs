/*
 * Reasons an object tree is opened, numbered 0 to 6 by position, with Default at 4 rather than 0.
 */
using System.Diagnostics.CodeAnalysis;

namespace Mimerex.WebApp.Models.Objects;

[SuppressMessage("Usage", "CA2211:Non-constant fields should not be visible", Justification = "This is basically a C# enum compiled as a JS numeric literal type")]
public enum ObjectTreePurpose
{
    Move,
    Security,
    New,
    Links,
    Default,
    Request,
    Templates,
}
