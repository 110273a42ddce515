using Dapper;
using Dapper.Contrib.Extensions;
using Mimerex.WebApp.Infrastructure.Data;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Models.Database
{
    /// <summary>
    /// An approval scheme (008's table class) with the reads the approval-scheme editor and its
    /// suggest field do.
    /// </summary>
    [Table("dbo.tApprovalSchema")]
    public class tApprovalSchema : API.Common.Model.Database.tApprovalSchema
    {
        /// <summary>
        /// A suggest-field entry: the scheme's id and name.
        /// </summary>
        public class SuggestApprovalSchemaModel
        {
            public int iApprovalSchemaId { get; private set; }

            public string sApprovalSchema { get; private set; }

            public SuggestApprovalSchemaModel(int id, string name)
            {
                iApprovalSchemaId = id;
                sApprovalSchema = name;
            }
        }

        public SuggestApprovalSchemaModel GetSuggestModel()
        {
            return new SuggestApprovalSchemaModel(iApprovalSchemaId, sApprovalSchema);
        }

        /// <summary>
        /// A scheme not saved yet (id 0), for the create form.
        /// </summary>
        public static tApprovalSchema NewSchema()
        {
            return new tApprovalSchema();
        }

        /// <summary>
        /// The scheme, removed or not; null when the id is unknown.
        /// </summary>
        public static tApprovalSchema GetSchemaById(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<tApprovalSchema>("SELECT * FROM tApprovalSchema WHERE iApprovalSchemaId = @id",
                    new { id }, scope.Transaction).FirstOrDefault();
            }
        }

        /// <summary>
        /// The schemes not removed whose name contains the query (ignoring case and accents), by
        /// name; an empty query gives them all.
        /// </summary>
        public static IEnumerable<tApprovalSchema> SuggestApprovalSchema(string query)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<tApprovalSchema>(@"
SELECT * FROM tApprovalSchema
WHERE dApprovalSchemaRemoved IS NULL
    AND (@query IS NULL OR @query = '' OR sApprovalSchema LIKE N'%' + @query + N'%' COLLATE Latin1_General_CI_AI)
ORDER BY sApprovalSchema", new { query }, scope.Transaction);
            }
        }
    }
}
