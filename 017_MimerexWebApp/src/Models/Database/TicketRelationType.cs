/*
 * Maps dbo.TicketRelationType rows and reads relation types through the ambient connection scope.
 * Each query method takes a ScopeInfo from ConnectionScope.Get, runs a Dapper query on its
 * Connection within its Transaction, and disposes the scope afterwards. GetAllLocalized reads one
 * locale's rows from vTicketRelationTypeLoc; the Get overloads find one row by name or by behavior
 * id.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Dapper;
using Dapper.Contrib.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Models.Database
{
    [Table("dbo.TicketRelationType")]
    public class TicketRelationType
    {
        public virtual string BeginName { get; set; }
        public virtual int? CustomField1 { get; set; }
        public virtual bool Cyclic { get; set; }
        public virtual bool Directional { get; set; }
        public virtual string EndName { get; set; }
        [Key]
        public virtual int id { get; set; }
        public virtual int MenuOrder { get; set; }
        public virtual bool OneToMany { get; set; }
        public virtual int TicketRelationTypeBehaviorId { get; set; }

        /// <summary>
        /// GetAllLocalized fills these from the view's columns of the same names.
        /// </summary>
        public string LocalizedBeginName { get; set; }
        public string LocalizedEndName { get; set; }

        /// <summary>
        /// Dapper buffers results by default, so every row is read before the scope is disposed.
        /// Returns the locale's types sorted by MenuOrder, or an empty sequence when none match.
        /// </summary>
        public static IEnumerable<TicketRelationType> GetAllLocalized(int localeId)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<TicketRelationType>(@"
                    select id, 
                    LocalizedBeginName, 
                    LocalizedEndName,
                    BeginName, 
                    EndName,
                    Directional, 
                    Cyclic,
                    OneToMany,
                    MenuOrder,
                    TicketRelationTypeBehaviorId,
                    CustomField1
                    from vTicketRelationTypeLoc 
                    where RelationTypeLocaleId = @localeId 
                    order by MenuOrder",
                    new { localeId = localeId },
                    scope.Transaction);
            }
        }

        public static TicketRelationType Get(string relationName)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // Matching either BeginName or EndName finds the type from either end's name.
                // FirstOrDefault gives null when nothing matches. With no order by clause, which
                // of several matches comes first is not fixed.
                var type = scope.Connection.Query<TicketRelationType>("select * from TicketRelationType where BeginName=@name or EndName=@name",
                   new { name = relationName }, scope.Transaction).FirstOrDefault();
                return type;
            }
        }

        public static TicketRelationType Get(int behaviorId)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // This returns null when no type has the behavior id.
                var type = scope.Connection.Query<TicketRelationType>("select * from TicketRelationType where TicketRelationTypeBehaviorId=@behavior",
                   new { behavior = behaviorId }, scope.Transaction).FirstOrDefault();
                return type;
            }
        }

        /// <summary>
        /// Each of the four paired members sits 16 above its counterpart, for example IsParentOf 19
        /// and IsChildOf 35, and Blocks 21 and IsBlockedBy 37. RelatesTo 18 has no pair.
        /// </summary>
        public enum SystemTicketRelationType
        {
            RelatesTo = 18, 
            IsParentOf = 19, 
            IsChildOf = 35,
            PrecedesBefore = 20,
            FollowsAfter = 36,
            Blocks = 21,
            IsBlockedBy = 37,
            IsDuplicatedBy = 22,
            Duplicates = 38
        }
    }
}
