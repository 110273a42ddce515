/*
 * Adds a column id, an optional section id and a column type string to the suggestion query, all
 * as plain settable properties.
 */
using Mimerex.API.SD.Exceptions;
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure.Custom;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Resources;
using Microsoft.AspNetCore.Http;
using ValidationException = Mimerex.API.SD.Exceptions.ValidationException;

namespace Mimerex.WebApp.Models
{
    public class CustomValuesSuggestQuery : SuggestQueryModel
    {
        public int ColumnId { get; set; }

        public int? SectionId { get; set; }

        public string ColumnType { get; set; }
    }
}
