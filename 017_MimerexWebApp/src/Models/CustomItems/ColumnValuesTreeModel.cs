/*
 * Loads all value rows of one column with a single query, builds a ColumnValuesInTree node per
 * row, then links each node under its parent in memory so Values holds only the root nodes with
 * nested children. The constructor does all the work.
 */
using System.Data;
using Mimerex.WebApp.Infrastructure.Data;
using Dapper;

namespace Mimerex.WebApp.Models.CustomItems
{
    public class ColumnValuesTreeModel
    {
        public List<ColumnValuesInTree> Values { get; set; }

        public ColumnValuesTreeModel(int columnId)
        {
            using (var scope = ConnectionScope.Get())
            {
                // The subquery counts direct children without filtering by column. Sorting by
                // nOrder makes each children list come out in that order, because nodes are
                // appended in list order.
                string q = @"select CV.*,
	                                (select count(1) cnt from tColumnValue Child where Child.ParentValue = CV.iColumnValueId) AS childrenCount
                           from tColumnValue CV where CV.liColumnId = @columnId
                           order by CV.nOrder";
                var rows = scope.Connection.Query(q, new { columnId }, scope.Transaction);

                var dictionary = new Dictionary<int, ColumnValuesInTree>();
                var list = new List<ColumnValuesInTree>();

                foreach (var row in rows)
                {
                    var item = new ColumnValuesInTree
                    {
                        id = row.iColumnValueId,
                        key = row.iColumnValueId,
                        pId = row.ParentValue,
                        hasChildren = row.childrenCount > 0,
                        name = row.ColumnValueShort,
                        title = row.ColumnValueShort,
                        order = row.nOrder,
                        children = null
                    };
                    dictionary[item.id] = item;
                    list.Add(item);
                }

                // Linking runs after the dictionary is complete, so a child that is read before
                // its parent still finds it. A node whose pId matches no row of this column stays
                // unattached and, being non-null, is also dropped from Values.
                foreach (var item in list)
                {
                    if (item.pId != null && dictionary.TryGetValue(item.pId.Value, out var parent))
                    {
                        // Leaves keep children null rather than an empty list.
                        parent.children ??= new List<ColumnValuesInTree>();
                        parent.children.Add(item);
                    }
                }

                Values = list.Where(n => n.pId == null).ToList();
            }
        }
    }

    public class ColumnValuesInTree
    {
        public int id { get; set; }
        public int key { get; set; }
        public string title { get; set; }
        public List<ColumnValuesInTree>? children { get; set; }
        public int? pId { get; set; }
        public bool hasChildren { get; set; }
        public string name { get; set; }
        public double order { get; set; }
    }
}
