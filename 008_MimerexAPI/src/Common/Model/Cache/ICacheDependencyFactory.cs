using Mimerex.API.Common.Repository.Interfaces;

namespace Mimerex.API.Common.Model.Cache;

/// <summary>
/// Gives long-lived caches (e.g. PersonSectionRolesCache) a repository for one database fetch at a
/// time: the cache outlives any DI scope, so it asks for a repository per fetch and hands it back
/// in a finally block.
/// </summary>
public interface ICacheDependencyFactory
{
    IPersonRightsRepository CreatePersonRightsRepository();

    /// <summary>Releases a repository got from CreatePersonRightsRepository (even after a failed fetch).</summary>
    void ReleasePersonRightsRepository(IPersonRightsRepository repository);
}
