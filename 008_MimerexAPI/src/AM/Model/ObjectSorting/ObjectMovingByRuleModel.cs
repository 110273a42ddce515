/*
 * Positional record pairing an object ID with its name.
 */
namespace Mimerex.API.AM.Model.ObjectSorting;

public record ObjectMovingByRuleModel
(
    int ObjectId,
    string ObjectName
);
