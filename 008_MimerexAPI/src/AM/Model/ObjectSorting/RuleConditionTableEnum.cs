/*
 * Two rule condition tables, with Object as 0 and Target as 1.
 */
using System;

namespace Mimerex.API.AM.Model.ObjectSorting
{
    public enum RuleConditionTableEnum
    {
        Object = 0,
        Target = 1
    }
}
