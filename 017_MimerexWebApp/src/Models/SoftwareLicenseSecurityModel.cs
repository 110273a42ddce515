/*
 * Models for the software license security pages: a page model holding the rights grid, and an
 * edit model for a single LicRight entry. The edit model works with form-friendly fields: MemberId
 * plus IsPerson for whom the right belongs to, and two booleans for the rights. Get fills these
 * from the stored columns, and CreateOrUpdate writes them back before saving.
 */
using Mimerex.WebApp.Models;
using Dapper;
using Dapper.Contrib.Extensions;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Collections.Generic;
using System.Linq;
using Mimerex.WebApp.Infrastructure.Data;

namespace Mimerex.WebApp.Models
{
    public class SoftwareLicenseSecurityModel
    {
        public SoftwareLicenseSecurityGrid Grid { get; set; }

        public SoftwareLicenseSecurityModel()
        {
            Grid = new SoftwareLicenseSecurityGrid();
        }
    }

    public class SoftwareLicenseRightModel : Database.LicRight
    {
        public int MemberId { get; set; }
        public bool IsPerson { get; set; }
        public bool Read { get; set; }
        public bool Modify { get; set; }

        /// <summary>
        /// Each read queries the database again. The list holds the active organization nodes plus
        /// a '0' entry labelled Unassigned, selected when NodeId is null, all sorted by display
        /// text.
        /// </summary>
        public IEnumerable<SelectListItem> Organizations
        {
            get
            {
                using (var scope = ConnectionScope.Get())
                {
                    var v = scope.Connection.Query<SelectListItem>(
                    @"
                    select cast(intNodeId as nvarchar(32)) as [Value],
	                    txtName as [Text],
	                    cast(case when intNodeId = @selId then 1 else 0 end as bit) as Selected
                    from tblNode
                    where lintClassId = @classId and IsActive = 1

                    union

                    select '0', @unassigned, cast(case when @selId is null then 1 else 0 end as bit)
                    order by Text", new { selId = NodeId, classId = API.Common.Model.Database.Class.ClassCode.clcOrganization, unassigned = Resources.Localization.Unassigned });

                    return v;
                }
            }
        }

        public SoftwareLicenseRightModel()
        {
        }

        /// <summary>
        /// An id of 0 or less returns a blank model, which CreateOrUpdate later inserts. Example:
        /// CanRead 1 and CanModify null load as Read true and Modify false.
        /// </summary>
        public static SoftwareLicenseRightModel Get(int id)
        {
            var right = new SoftwareLicenseRightModel();
            if (id > 0)
            {
                using (var scope = ConnectionScope.Get())
                {
                    right = scope.Connection.Query<SoftwareLicenseRightModel>("select * from LicRight where id = @id", new { id = id }, scope.Transaction).SingleOrDefault();
                    right.IsPerson = right.PersonId != null;
                    right.MemberId = (int)(right.PersonId != null ? right.PersonId : right.RoleId);
                    right.Read = (right.CanRead == null ? null : (int?)right.CanRead) == 1;
                    right.Modify = (right.CanModify == null ? null : (int?)right.CanModify) == 1;
                }
            }

            return right;
        }

        /// <summary>
        /// Only one of PersonId and RoleId is set, depending on IsPerson. A false right is stored
        /// as null rather than 0. The Unassigned option's value 0 is reset to default before
        /// saving. A non-zero id updates the existing row, and zero creates a new one.
        /// </summary>
        public void CreateOrUpdate()
        {
            this.PersonId = IsPerson ? MemberId : null;
            this.RoleId = !IsPerson ? MemberId : null;
            this.CanRead = Read ? (byte)1 : null;
            this.CanModify = Modify ? (byte)1 : null;
            this.NodeId = this.NodeId == 0 ? default : this.NodeId;

            if (id != 0)
            {
                Update();
            }
            else
            {
                Create();
            }
        }
    }
}
