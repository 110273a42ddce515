/*
 * Groups a table name with its id, vector and time column names.
 */
namespace Mimerex.API.AI.Model
{
    internal record VectorColumnNames(
       string TableName,
       string IdColumnName,
       string VectorColumnName,
       string TimeColumnName
   );
}
