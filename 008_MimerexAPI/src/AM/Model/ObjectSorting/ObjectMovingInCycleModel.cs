/*
 * Positional record pairing a node ID with a rule ID.
 */
namespace Mimerex.API.AM.Model.ObjectSorting;

public record ObjectMovingInCycleModel
(
    int NodeId,
    int RuleId
);
