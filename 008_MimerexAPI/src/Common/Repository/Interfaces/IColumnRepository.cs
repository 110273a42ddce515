/*
 * Declares access to tColumn definitions. Columns can be looked up by id or by table and column
 * name, where GetByName may return null. It also declares the column's type as a string or as a
 * nullable SqlDbType, export to ColumnModel, import from ColumnXmlModel, and listings per section
 * type or per table, with the table filter off by default.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model.XmlExport;
using Mimerex.Context.DB;

namespace Mimerex.API.Common.Repository.Interfaces;

public interface IColumnRepository
{
    tColumn GetById(int columnId);

    tColumn? GetByName(string tableName, string columnName);

    int GetId(string tableName, string columnName);

    string GetColumnType(string table, string column);

    SqlDbType? GetDbType(string table, string column);

    ColumnModel GetExportModelById(int columnId);

    void Import(ColumnXmlModel model);

    IEnumerable<tColumn> GetAllForSectionType(int sectionId);

    IEnumerable<tColumn> GetAll(string table, bool integrationExclusionFilter = false);
}
