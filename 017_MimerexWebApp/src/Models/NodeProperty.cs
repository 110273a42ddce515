/*
 * Holds the models for node properties and for suggesting property values during editing.
 * NodeProperty is a plain row that can look up its Kind record. NodeEditProperty packs the search
 * inputs into an API Property and asks ObjectProperty for possible values.
 * NodeEditPropertySuggestQuery extends SuggestQueryModel with matching fields.
 */
using Mimerex.API.AM;
using Mimerex.API.AM.Model;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.AM.Interfaces;
using Dapper;
using Microsoft.AspNetCore.Http;
using Mimerex.WebApp.Infrastructure.Data;
using Kind = Mimerex.WebApp.Models.Database.Kind;

namespace Mimerex.WebApp.Models
{
    public class NodeProperty
    {
        public int NodeId { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public int? NodeIdValue { get; set; }
        public bool Detected { get; set; }
        public bool FromAD { get; set; }
        public bool CanModify { get; set; }
        public int? ParentNodeId { get; set; }
        public int? iOrder { get; set; }
        public int KindId { get; set; }
        public bool SelectOnly { get; set; }
        public bool Inheritable { get; set; }


        public override string ToString()
        {
            // A null Value renders as an empty string, never as null.
            if (Value == null)
                return string.Empty;
            else
                return Value;
        }

        public Kind GetKind()
        {
            // Runs one query per call inside a connection scope, using the scope's transaction,
            // and returns null when no tblKind row has this KindId.
            using (var db = Infrastructure.Data.ConnectionScope.Get())
            {
                return db.Connection.Query<Kind>("SELECT * FROM tblKind WHERE intKindId = @id", new { id = KindId }, db.Transaction).FirstOrDefault();
            }
        }
    }

    public class NodeEditProperty
    {
        public static IEnumerable<object> SuggestProperty(string sample, int nodeId, int? valueKindId, bool globalScope, int kindId, IEnumerable<int> classIds)
        {
            // Class ids are joined with commas, so [3, 5] becomes "3,5"; a null list stays null
            // rather than becoming an empty string.
            var nodeProperty = new Mimerex.API.AM.Model.Property
            {
                ObjectId = nodeId,
                KindId = kindId,
                ValueKindId = valueKindId,
                HasGlobalScope = globalScope,
                SampleString = sample,
                ClassIds = classIds == null ? null : string.Join(",", classIds)
            };

            return API.AM.ObjectProperty.GetPosibleValues(nodeProperty);
        }
    }

    public class NodeEditPropertySuggestQuery : SuggestQueryModel
    {
        public int? ValueKindId { get; set; }
        public int NodeId { get; set; }
        public bool GlobalScope { get; set; }
        public int KindId { get; set; }
        public string SelectedObjectIds { get; set; }
    }
    
}
