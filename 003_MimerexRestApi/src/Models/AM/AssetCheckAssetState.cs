/*
 * Asset states numbered from 1, so the default value 0 matches no member.
 */
namespace Mimerex.Rest.Api.Models.AM
{
    public enum AssetCheckAssetState
    {
        NotFound = 1,
        Found = 2,
        Changed = 3,
        New = 4
    }
}
