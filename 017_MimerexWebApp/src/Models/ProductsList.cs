/*
 * Product search grid that lists products whose full name contains every word the user typed. The
 * search text comes in through a constructor, either directly or under the "searchedValue" key of
 * the additional data, and OnInitialSelect sends it back under that same key. The nested select
 * response turns it into SQL: an empty search yields a query with the right columns and no rows,
 * and otherwise a LIKE filter is built from the words. CustomViewParameters then draws the icon
 * column from each row's validity flag.
 */
using System.Collections.Generic;
using Mimerex.WebApp.Models.Grid;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using System;
using System.Linq;
using System.Web;
using Mimerex.WebApp.Models.Grid.Callbacks;
using System.Data;
using Dapper;
using System.Text;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Routing;
using Mimerex.WebApp.Models.Common;
using Microsoft.AspNetCore.Http;
using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure.Data;

namespace Mimerex.WebApp.Models
{
    public class ProductsList : WebGrid
    {
        public const string PROFILE_NAME = @"Asset\ProductsList";
        /// <summary>
        /// Searches shorter than this, counted after trimming and replacing '*', produce a filter
        /// that matches nothing.
        /// </summary>
        const int minimalSearchLength = 3;
        /// <summary>
        /// Member names match the column aliases in FormatQuery's select lists, which is how the
        /// declared columns line up with the query result.
        /// </summary>
        private enum ColumnIds
        {
            sIcon,
            FullName,
            producer,
            type
        }
        public override bool CountTotalItems => true;

        public string SearchedValue { get; private set; }

        /// <summary>
        /// For the sIcon column, returns one icon whose colour and tooltip depend on bolValid:
        /// yellow with the valid text, grey with the invalid text, and the caption hidden. Every
        /// other column falls through to the base grid.
        /// </summary>
        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            if (dbColumn == "sIcon")
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                var iconList = new List<Tuple<string, string, string>>();

                // The cast expects a real boolean. The zero-row query's '' placeholder is never
                // reached because that query returns no rows.
                if ((bool)rowData["bolValid"])
                {
                    iconList.Add(new Tuple<string, string, string>("apps_20_regular", "fabric-icon__yellow", Resources.Localization.ValidProduct));
                }
                else
                {
                    iconList.Add(new Tuple<string, string, string>("apps_20_regular", "fabric-icon__grey", Resources.Localization.InvalidProduct));
                }

                parameters.Add("showText", false);
                parameters.Add("icons", iconList);
                return parameters;
            }

            return base.CustomViewParameters(dbColumn, rowData);
        }

        public override void OnInitialSelect(SelectCallbackResponse response)
        {
            // Echoes the search text back in the response, so the client can pass it again under
            // the key the dictionary constructor reads.
            response.AdditionalParameters["searchedValue"] = SearchedValue.ToString();
        }

        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            if (model == null)
                return new ProductsListSelectResponse(this);

            return new ProductsListSelectResponse(model, this);
        }

        public class ProductsListSelectResponse : SelectCallbackResponse
        {
            public ProductsListSelectResponse(ProductsList grid) : base(grid)
            {
            }

            public ProductsListSelectResponse(CallbackModel model, ProductsList grid) : base(model, grid)
            {
            }

            /// <summary>
            /// An empty search still returns a query with the same column aliases, selected with
            /// top 0, so the grid gets its column shape but no rows. A non-empty search is capped
            /// at 500 rows and joins the product type, its dictionary text and the optional
            /// producer company.
            /// </summary>
            protected override void FormatQuery()
            {
                if (string.IsNullOrEmpty(((ProductsList)_grid).SearchedValue))
                {
                    _query = "select top 0 '' sIcon, '' intProductId, '' FullName, '' bolValid, '' producer, '' type";
                    return;
                }

                _query = @"select top 500 '' sIcon, intProductId, FullName, tblProduct.bolValid, tblCompany.txtName producer, tblDict.txtText type
                                FROM tblProduct
                                JOIN tblProductType ON tblProduct.lintProductTypeId = intProductTypeId
                                JOIN tblDict ON tblDict.lintProductTypeId = intProductTypeId
                                LEFT JOIN tblCompany ON intCompanyId = lintProducerCompanyId
                                WHERE " + BuildLikeQuery();
            }

            /// <summary>
            /// Example: "HP Laser" is lowered and split into "hp" and "laser", giving
            /// LOWER(FullName) LIKE '%hp%' AND LOWER(FullName) LIKE '%laser%'. "ab" is shorter than
            /// three characters and gives "0=1".
            /// </summary>
            private string BuildLikeQuery()
            {
                string searchedValue = ((ProductsList)_grid).SearchedValue?.Trim();

                string falseCondition = "0=1";
                if (searchedValue is null) return falseCondition;

                // Single quotes are doubled because the words are pasted inside a SQL string
                // literal. '*' becomes a space, so "hp*laser" splits into two words.
                searchedValue = searchedValue.Replace("'", "''").Replace('*', ' ').Trim().ToLower();

                // If searched value is too short, don't return anything
                if (searchedValue.Length < minimalSearchLength) return falseCondition;

                string[] valueParts = searchedValue.Split(' ');

                if (valueParts.Length == 0) return falseCondition;

                StringBuilder result = new StringBuilder("");
                int counter = 0;

                foreach (var valuePart in valueParts)
                {
                    result.Append(string.Format("LOWER(FullName) LIKE '%{0}%'", valuePart));

                    counter++;
                    // " AND " is only put between parts, never after the last one.
                    if (counter != valueParts.Length)
                    {
                        result.Append(" AND ");
                    }
                }

                return result.ToString();
            }
        }

        /// <summary>
        /// Returns true, so the grid starts without querying. Results come only once a search value
        /// is supplied.
        /// </summary>
        public override bool EmptyInitialSelect()
        {
            return true;
        }

        /// <summary>
        /// The four visible columns are the validity icon, product name, vendor and type. The data
        /// columns carry the id, name and validity flag with each row, and CustomViewParameters
        /// reads bolValid from there.
        /// </summary>
        public override void DeclareColumns()
        {            
            AddDbColumn(Mimerex.WebApp.Resources.Localization.Icon, ColumnIds.sIcon, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Mimerex.WebApp.Resources.Localization.coProduct, ColumnIds.FullName, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Mimerex.WebApp.Resources.Localization.Vendor, ColumnIds.producer, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Mimerex.WebApp.Resources.Localization.coProductType, ColumnIds.type, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDataColumn("intProductId", true);
            AddDataColumn("FullName");
            AddDataColumn("bolValid");
        }

        public override string DefaultSortExpression()
        {
            return "FullName ASC";
        }  

        /// <summary>
        /// All three constructors set the same state: multi-select, no views, query everything, no
        /// further loading. They differ only in where the search text comes from. A missing
        /// "searchedValue" key gives an empty search.
        /// </summary>
        public ProductsList(Dictionary<string, string> additionalData) : base(PROFILE_NAME)
        {
            ShowViews = false;
            SearchedValue = additionalData.ContainsKey("searchedValue") ? additionalData["searchedValue"].ToString() : "";

            Mode = SelectMode.Multi;
            QueryAll = true;

            DeclareColumns();

            NoNextLoad = true;
        }

        public ProductsList(string searchedValue) : base(PROFILE_NAME)
        {
            ShowViews = false;
            SearchedValue = searchedValue;

            Mode = SelectMode.Multi;
            QueryAll = true;

            DeclareColumns();

            NoNextLoad = true;
        }

        public ProductsList() : base(PROFILE_NAME)
        {
            ShowViews = false;
            SearchedValue = "";

            Mode = SelectMode.Multi;
            QueryAll = true;

            DeclareColumns();

            NoNextLoad = true;
        }        

        public override string GetInitialProfileValue()
        {
            return Mimerex.WebApp.Resources.Localization.Admin_ProductsList_StateString;
        }
    }
}
