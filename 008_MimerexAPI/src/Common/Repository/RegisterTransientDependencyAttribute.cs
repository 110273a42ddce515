namespace Mimerex.API.Common.Repository;

/// <summary>
/// Names the interface a repository is registered under. AddMimerexApi registers every
/// repository by its base class under all its interfaces, so this mark only documents it.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
internal sealed class RegisterTransientDependencyAttribute : Attribute
{
    public Type Interface { get; set; }
}
