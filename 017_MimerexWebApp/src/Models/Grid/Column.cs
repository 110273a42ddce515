/*
 * Holds one user's settings for a column (filter, sort, width and values filter) on top of its
 * shared ColumnDefinition. A Column can be built with defaults, from a client callback field, or
 * from a saved profile XML node. SaveState writes the same attributes back, so a profile
 * round-trips. ColumnSortComparer orders columns by their sort position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Mimerex.WebApp.Models.Grid.Callbacks;

namespace Mimerex.WebApp.Models.Grid
{
    public class Column
    {
        public ColumnDefinition Definition { get; set; }
        public string Filter { get; set; }
        public Sort Sort { get; set; }
        public int Width { get; set; }
        public int ValuesFilter { get; set; }

        /// <summary>
        /// Default width is 100; order -1 with no direction marks an unsorted column.
        /// </summary>
        public Column(ColumnDefinition definition, SortDirection direction = SortDirection.None, int order = -1)
        {
            Definition = definition;
            Filter = null;
            ValuesFilter = 0;
            Sort = new Sort { Direction = direction, Order = order };
            Width = 100;
        }

        /// <summary>
        /// Takes every user setting from the callback field, including its sort direction and sort
        /// order.
        /// </summary>
        public Column(ColumnDefinition definition, CallbackModel.Field field)
        {
            Definition = definition;
            Filter = field.filter;
            Width = field.width;
            ValuesFilter = field.valuesFilter; //!!! filtr s hodnotami - dostupne hodnoty, checkboxy...
            Sort = new Sort { Order = field.sortOrder, Direction = field.sort };
        }

        /// <summary>
        /// Missing attributes fall back to width 100, no filter and values filter 0. A SortOrder of
        /// -1, or none at all, means unsorted, and Order then keeps its default of 0.
        /// </summary>
        public Column(ColumnDefinition definition, XmlNode profileNode)
        {
            Definition = definition;
            Sort = new Sort();

            Width = WebGrid.GetIntAttribute(profileNode, "Width", 100);
            int sortOrder = WebGrid.GetIntAttribute(profileNode, "SortOrder", -1);
            if (sortOrder == -1)
            {
                Sort.Direction = SortDirection.None;
            }
            else
            {
                // SortAsc defaults to false, so a saved order without SortAsc is read as
                // descending.
                bool asc = WebGrid.GetBoolAttribute(profileNode, "SortAsc", false);
                Sort.Order = sortOrder;
                Sort.Direction = asc ? SortDirection.Ascending : SortDirection.Descending;
            }

            Filter = WebGrid.GetStringAttribute(profileNode, "Filter", null);
            ValuesFilter = WebGrid.GetIntAttribute(profileNode, "ValuesFilter", 0);
        }

        /// <summary>
        /// Writes only non-default values: Filter when non-empty, SortOrder and SortAsc when
        /// sorted, ValuesFilter when non-zero. Visible is always "1", and slow columns also store
        /// their caption and slow flag.
        /// </summary>
        public XmlElement SaveState(XmlDocument doc)
        {
            XmlElement profileCol = doc.CreateElement("Column");
            profileCol.Attributes.Append(WebGrid.CreateAttribute(doc, "Id", Definition.Id));
            profileCol.Attributes.Append(WebGrid.CreateAttribute(doc, "ColumnId", Definition.Index.ToString()));
            profileCol.Attributes.Append(WebGrid.CreateAttribute(doc, "Visible", "1"));
            profileCol.Attributes.Append(WebGrid.CreateAttribute(doc, "Width", Width.ToString()));
            if (!String.IsNullOrEmpty(Filter))
            {
                profileCol.Attributes.Append(WebGrid.CreateAttribute(doc, "Filter", Filter.ToString()));
            }
            if (Sort.Direction != SortDirection.None)
            {
                profileCol.Attributes.Append(WebGrid.CreateAttribute(doc, "SortOrder", Sort.Order.ToString()));
                profileCol.Attributes.Append(WebGrid.CreateAttribute(doc, "SortAsc", Sort.Direction == SortDirection.Ascending ? "1" : "0"));
            }
            if (ValuesFilter != 0)
            {
                profileCol.Attributes.Append(WebGrid.CreateAttribute(doc, "ValuesFilter", ValuesFilter.ToString()));
            }
            if (Definition.Slow)
            {
                profileCol.Attributes.Append(WebGrid.CreateAttribute(doc, "Caption", Definition.Caption));
                profileCol.Attributes.Append(WebGrid.CreateAttribute(doc, "Slow", Definition.Slow.ToString()));
            }

            return profileCol;
        }

        public override string ToString()
        {
            return "Id: " + Definition?.Id + " Caption: " + Definition?.Caption;
        }
    }

    public class ColumnSortComparer : IComparer<Column>
    {
        /// <summary>
        /// Returns the difference of the two orders: orders 1 and 3 give -2, so x sorts first, and
        /// columns with order -1 come before all sorted ones.
        /// </summary>
        public int Compare(Column x, Column y)
        {
            return x.Sort.Order - y.Sort.Order;
        }
    }
}
