/*
 * Immutable record pairing a sequence id with a tblKind value.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Repository
{
    public record SequenceKind(int sequenceId, tblKind kind);
}
