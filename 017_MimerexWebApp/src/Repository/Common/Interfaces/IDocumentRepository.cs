/*
 * Declares fetching documents by a column name and that column's id value.
 */
using Mimerex.WebApp.Models.Database;
using System.Collections.Generic;

namespace Mimerex.WebApp.Repository.Common.Interfaces;

public interface IDocumentRepository
{
    IEnumerable<tDocument> GetDocumentsByColumnName(string columnName, int columnId);
}
