/*
 * Backs the page where a data query's SQL is run. LoadModel maps the stored record and, when query
 * text is given, builds an execution grid for that text. Execute saves SqlQuery through the
 * service and returns the column types it reports. LoadModel returns null for an unknown id, and
 * it returns a new model rather than filling the instance it is called on.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Mappers.Common;
using Mimerex.WebApp.Models.Admin.DataQueries;
using Mimerex.WebApp.Service.Common.Interfaces;
using System.Collections.Generic;
using System.Data;

namespace Mimerex.WebApp.ViewModels.Admin
{
    public class DataQueryQueryViewModel
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string SqlQuery { get; set; }

        public bool IsPopup { get; set; }

        public DataQueryExecuteGrid Grid { get; set; }

        public string ErrorMessage { get; set; }

        public DataQueryQueryViewModel LoadModel(int id, string query)
        {
            DataQuery result = dataQueryService.GetById(id);

            if (result == null)
                return null;

            DataQueryQueryViewModel model = DataQueryMapper.ToDataQueryQueryViewModel(result);

            if (string.IsNullOrEmpty(query) == false)
            {
                try
                {
                    // The cached column list for this query is removed first, so the grid takes
                    // the columns of the given query text and not cached ones.
                    CacheUtil.RemoveItem(CacheIdUtils.DataQueryColumns(id));
                    model.Grid = new DataQueryExecuteGrid(query, id);
                    model.ErrorMessage = null;
                }
                catch (InvalidExpressionException e)
                {
                    // Only InvalidExpressionException is caught: Grid stays unset and its message
                    // is shown, while any other exception propagates.
                    model.ErrorMessage = e.Message;

                    if (string.IsNullOrEmpty(query))
                        dataQueryService.UpdateQuery(id, model.SqlQuery);
                }
            }

            return model;
        }

        public IEnumerable<ColumnTypes> Execute()
        {
            return dataQueryService.UpdateQuery(Id, SqlQuery);
        }

        private IDataQueryService dataQueryService = DIContainerAccessor.Get<IDataQueryService>();
    }
}
