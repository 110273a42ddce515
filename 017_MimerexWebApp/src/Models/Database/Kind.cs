/*
 * Maps dbo.tblKind and adds static readers that load kinds from vKindLoc for the current person's
 * locale. GetAll builds its SQL per caller. A person with the global ApplicationSettings role gets
 * both read flags as constant 1. Everyone else gets them from a left join over the KindRight rows
 * that their roles can read. DbType maps KindDataTypeId to the SQL Server type used for the kind's
 * values. Each reader opens a ConnectionScope and passes its transaction.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Dapper;
using Dapper.Contrib.Extensions;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Mimerex.WebApp.Models.Database
{
    [Table("dbo.tblKind")]
    public class Kind
    {
        public string LocalizedName { get; set; }

        /// <summary>
        /// GetAll sets this true when the person's readable KindRight rows for the kind have a null
        /// minimum ClassId; because MIN skips nulls, that means every such row has a null ClassId.
        /// </summary>
        public bool CanReadAll { get; set; }

        /// <summary>
        /// GetAll sets this true when the person has no readable KindRight row for the kind at all;
        /// a kind whose rows all carry a ClassId gets false for both flags.
        /// </summary>
        public bool CannotReadAll { get; set; }

        public virtual bool bolGlobalScope { get; set; }
        public virtual bool bolUnique { get; set; }
        public virtual bool bSelectOnly { get; set; }
        public virtual string Category { get; set; }
        public virtual bool CleanValueByCopying { get; set; }
        public virtual string ColumnName { get; set; }
        /// <summary>
        /// Date maps to Date and Number to Float; Text, User and any unknown id fall back to
        /// NVarChar. For example, KindDataTypeId 3 gives Float, and 1 gives NVarChar.
        /// </summary>
        public SqlDbType DbType
        {
            get
            {
                switch (KindDataTypeId)
                {
                    case (int)KindDataType.DataTypeId.Date:
                        return SqlDbType.Date;
                    case (int)KindDataType.DataTypeId.Number:
                        return SqlDbType.Float;
                    default:
                        return SqlDbType.NVarChar;
                }
            }
        }

        public virtual int? intFlags { get; set; }
        public virtual int? intKindCode { get; set; }

        [Key]
        public virtual int intKindId { get; set; }
        public virtual int? intOrder { get; set; }
        public virtual int KindDataTypeId { get; set; }
        public virtual int? lintValueKindId { get; set; }
        public virtual int? Precision { get; set; }
        public virtual bool RequiredForAllClasses { get; set; }
        public virtual string txtName { get; set; }

        /// <summary>
        /// canModify is decided once per call. When it is true, the KindRight join is dropped and
        /// both flags are the literal 1. buffered: true loads every row into memory, so the
        /// returned sequence does not read from the connection after the scope is disposed.
        /// </summary>
        public static IEnumerable<Kind> GetAll()
        {
            var canModify = PersonPrincipal.CurrentPerson.HaveGlobalRole(RoleBehavior.BehaviorId.ApplicationSettings, true);

            using (var scope = ConnectionScope.Get())
            {
                // The only interpolated pieces are fixed SQL fragments chosen by canModify; the
                // locale and person ids are passed as query parameters.
                var result = scope.Connection.Query<Kind>(
                    $@"
                select kl.*, 
	                {(canModify ? "1" : @"case when kr.KindId is not null and kr.ClassId is null then 1 else 0 end")} CanReadAll, 
	                {(canModify ? "1" : "case when kr.KindId is null then 1 else 0 end")} CannotReadAll
                from vKindLoc kl
                {(canModify ? "" : @"left join (
                    select
                        kr.KindId,
		                min(kr.ClassId) ClassId
                    from KindRight kr 
                        join tRolePerson rp on rp.liRolePersonRoleId=kr.RoleId and rp.liRolePersonPersonId=@personId
	                where CanRead = 1
                    group by kr.KindId
                ) kr on kr.KindId=kl.intKindId")}
                where kl.KindLocaleId = @localeId",
                    new { localeId = PersonPrincipal.CurrentPerson.LocaleId(), personId = PersonPrincipal.CurrentPersonId }, scope.Transaction, buffered: true);

                return result;
            }
        }

        /// <summary>
        /// Skips kinds whose intKindCode is 11, 12 or 102. The explicit null test keeps uncoded
        /// kinds, because NOT IN on a null code yields unknown and would drop them. No permission
        /// columns are selected, so CanReadAll and CannotReadAll stay false.
        /// </summary>
        public static IEnumerable<Kind> GetAllForAssetCheck()
        {
            using (var scope = ConnectionScope.Get())
            {
                var kinds = scope.Connection.Query<Kind>("select * from vKindLoc where (intKindCode not in (11, 12, 102) or intKindCode is null) and KindLocaleId = @localeId",
                    new { localeId = PersonPrincipal.CurrentPerson.LocaleId() }, scope.Transaction, buffered: true);

                return kinds;
            }
        }

        /// <summary>
        /// Reads tblKind rather than vKindLoc, so both read flags stay false. QueryFirst throws
        /// when no row has the id.
        /// </summary>
        public static Kind GetById(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                var result = scope.Connection.QueryFirst<Kind>("select * from tblKind where intKindId = @id", new { id }, scope.Transaction);

                return result;
            }
        }
    }
}
