using System.Collections.Generic;
using System.Linq;
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.AM
{
    public static partial class ObjectProperty
    {
        /// <summary>
        /// The values a property may take that contain its SampleString: the value list of its
        /// value kind (or of its own kind), and, for a property without a value kind, the values
        /// objects already hold, of the listed classes unless the property has global scope.
        /// </summary>
        private const string PossibleValuesQuery = @"
select distinct top 50 v.txtValue, @kindId as lintKindId
from (
    select kv.txtValue
    from tblKindValue kv
    where kv.lintKindId = isnull(@valueKindId, @kindId)
    union
    select np.TextValue
    from vNodeProperty np
    join tblNode n on n.intNodeId = np.NodeId
    where @valueKindId is null and np.KindId = @kindId and np.TextValue is not null
        and (@classIds is null or n.lintClassId in (select id from ftCommaListToTableIds(@classIds)))
) v
where @sampleString is null or v.txtValue like '%' + @sampleString + '%'
order by v.txtValue";

        public static IEnumerable<string> GetPosibleValues(Property property)
        {
            if (property.HasGlobalScope)
            {
                property.ClassIds = null;
            }

            return ActionInvoker<IObjectPropertyRepository>.InvokeAction(repository => repository.GetPossibleValues(PossibleValuesQuery, property).Select(v => v.txtValue).ToList());
        }
    }
}
