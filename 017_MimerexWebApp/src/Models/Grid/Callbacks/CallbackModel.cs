/*
 * Carries the parameters of a grid callback: the command, paging start, the view being shown or
 * shared, flags for filtering, archive, tiles and layout, a free-form string dictionary, and
 * per-column filter, sort and width settings. It is plain data with no behaviour; CallbackResponse
 * subclasses receive it, and the Excel-analysis response caches it whole.
 */
using System;
using System.Collections.Generic;

namespace Mimerex.WebApp.Models.Grid.Callbacks
{
    public class CallbackModel
    {
        public string callback { get; set; }
        public string command { get; set; }

        public int startRow { get; set; }
        public string viewName { get; set; }
        public Guid viewId { get; set; }

        public int viewIndex { get; set; }
        public int? sharedViewId { get; set; }
        public int sharedViewOwner { get; set; }
        public string sharedViewOwnerName { get; set; }
        public Dictionary<string, string> additionalData { get; set; }

        public bool filterActive { get; set; }
        public string name { get; set; }
        public bool showTiles { get; set; }
        public bool? archive { get; set; }
        public bool removed { get; set; }
        public bool unpinned { get; set; }
        public int recordsPerSelect { get; set; }
        public bool detailHorizontal { get; set; }
        public bool getCountOnly { get; set; }

        /// <summary>
        /// Defaults to true when not set, unlike the other boolean flags, which default to false.
        /// </summary>
        public bool useCachedUnreadTicketCount { get; set; } = true;

        public class Field
        {
            public string filter { get; set; }
            /// <summary>
            /// Defaults to -1 rather than 0, so an unset field stays distinct from one given sort
            /// position 0.
            /// </summary>
            public int sortOrder { get; set; } = -1;
            public SortDirection sort { get; set; }
            /// <summary>
            /// Defaults to 100 when no width is supplied.
            /// </summary>
            public int width { get; set; } = 100;
            public string dbName { get; set; }
            public string id { get; set; }
            public int valuesFilter { get; set; }
        }

        /// <summary>
        /// Starts as an empty list, so it is not null unless null is assigned to it.
        /// </summary>
        public List<Field> fields { get; set; } = new List<Field>();
    }
}
