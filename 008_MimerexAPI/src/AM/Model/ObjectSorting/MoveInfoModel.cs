/*
 * Positional record holding one rule's source ID lists and all-objects flag, optional target type
 * and ID, condition text and columns, and last move time.
 */
using System;
using System.Collections.Generic;

namespace Mimerex.API.AM.Model.ObjectSorting;

/// <summary>
/// The generated equality compares the IEnumerable members by reference.
/// </summary>
public record MoveInfoModel
(
    int RuleId,
    IEnumerable<int> SrcObjectIds,
    IEnumerable<int> SrcTypeIds,
    Boolean SrcAllObjects,
    IEnumerable<int> ObjectOfAllTypeIds,
    int? TarObjectType,
    int? TarObjectId,
    string RuleCondition,
    IEnumerable<string> ObjectConditionColumns,
    IEnumerable<string> TargetConditionColumns,
    DateTime LastMoveTime
);
