using System.Collections.Generic;
using System.Linq;

namespace Mimerex.RestApi.Infrastructure.OData.CustomFilters
{
    /// <summary>
    /// Interface for custom OData filters. Every class which wants to implement some custom filter MUST inherit from this interface.
    /// </summary>
    public interface IODataCustomFilter
    {
        /// <summary>
        /// Executes the filter of a query.
        /// </summary>
        /// <param name="filter">
        /// The filter of the query.<para />
        /// Should be in the form of [left-operator] and [right-operator] followed by some prefix and then the original query must follow, <b>except the original filter was empty.</b>
        /// If the original filter was empty, [right-operator] SHOULD be omitted, <b>except there is no custom filter and there is something to extend.</b>
        /// <para />
        /// <c>Example:</c>
        /// <c>[ParentTypeId eq 5] and [ParentId eq 71] and [ParentTypeId eq 5] and [ParentId eq 71] and [$query_filter] or [ParentTypeId eq 5] and [ParentId eq 71]</c>
        /// </param>
        /// <param name="parameters">
        /// The dictionary of parameters for building a specific filter.<para />
        /// The key must start with <c>@prF_</c> (prF = prefix of filter) followed by name of parameter.
        /// For example if you want to have a value 69, and you know that it will be filtered by WindowId, this would be a parameter name: <c>@prF_windowId</c>
        /// "window_id" is a database name of the column, which was declared in custom xml. Therefore the key MUST be unique.
        /// </param>
        /// <remarks>
        /// <paramref name="parameters" /> will grow linearly with every custom filter. Therefore <b>DO NOT EXECUTE</b> this sql query as one big file.
        /// If you need more filters, maintain a string builder, where you will sequentially add your filters.
        /// </remarks>
        void Execute(ref string filter, ref Dictionary<string, object> parameters);
    }
}
