/*
 * Maps dbo.LicRight, where each row pairs a person or role with an organization node and byte read
 * and modify flags. Every create, update or delete writes an audit record after the database call.
 * The record turns person, role and node ids into display names through tPerson, tRole and the
 * object service. Update reads the stored row before overwriting it, so the log can show original
 * and new values side by side.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.AM.Interfaces;
using Dapper.Contrib.Extensions;
using System.Collections.Generic;

namespace Mimerex.WebApp.Models.Database
{
    [Table("dbo.LicRight")]
    public class LicRight
    {
        /// <summary>
        /// A new service is created with every instance, including rows Dapper materializes; it is
        /// used only to turn NodeId into a node name for the audit log.
        /// </summary>
        IObjectService nodeService = new ObjectService();

        public virtual byte? CanModify { get; set; }
        public virtual byte? CanRead { get; set; }

        [Key]
        public virtual int id { get; set; }
        public virtual int? NodeId { get; set; }
        public virtual int? PersonId { get; set; }
        public virtual int? RoleId { get; set; }

        /// <summary>
        /// Dapper.Contrib's Insert writes back the generated id, and the audit record is built
        /// after the scope block from this object's values.
        /// </summary>
        public void Create()
        {
            using (var scope = ConnectionScope.Get())
                scope.Connection.Insert(this, scope.Transaction);

            LogLicRightCreatedRemoved(Mimerex.API.Common.AuditLog.MessageType.LogLicRightCreated);
        }
        /// <summary>
        /// original is read in the same scope just before the update, so the log compares against
        /// the stored values and not against this object.
        /// </summary>
        public void Update()
        {
            LicRight original;
            using (var scope = ConnectionScope.Get())
            {
                original = scope.Connection.Get<LicRight>(id, scope.Transaction);
                scope.Connection.Update(this, scope.Transaction);
            }

            LogLicRightChanged(original);
        }
        public void Delete()
        {
            using (var scope = ConnectionScope.Get())
                scope.Connection.Delete(this, scope.Transaction);

            LogLicRightCreatedRemoved(Mimerex.API.Common.AuditLog.MessageType.LogLicRightRemoved);
        }

        /// <summary>
        /// Loads the row by id and hands it to the instance Delete, which opens its own
        /// ConnectionScope and writes the removal audit record.
        /// </summary>
        public static void Delete(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                var licRight = scope.Connection.Get<LicRight>(id, scope.Transaction);
                licRight.Delete();
            }
        }

        /// <summary>
        /// A flag equal to 1 prints Yes; null, 0 or any other byte prints No. For example, CanRead
        /// 1 and CanModify null give Allow read Yes and Allow change No.
        /// </summary>
        private void LogLicRightCreatedRemoved(Mimerex.API.Common.AuditLog.MessageType logType)
        {
            var parameters = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Group/person", GetPersonNameOrRoleName(this)),
                new KeyValuePair<string, string>("Licenses belonging to the organization", GetOrganizationName(this)),
                new KeyValuePair<string, string>("Allow read", CanRead == 1 ? "Yes" : "No"),
                new KeyValuePair<string, string>("Allow change", CanModify == 1 ? "Yes" : "No")
            };

            Mimerex.API.Common.AuditLog.LogAuditRecord(logType, parameters, true);
        }

        /// <summary>
        /// The person or role entry and the organization entry are always present: one value when
        /// unchanged, or an original and new pair when changed. Read and change flags appear only
        /// when they differ. For example, changing only CanRead from 0 to 1 gives four entries:
        /// Group/person, organization, Allow read (original) No and Allow read (new) Yes.
        /// </summary>
        private void LogLicRightChanged(LicRight original)
        {
            var parameters = new List<KeyValuePair<string, string>>();
            // Person and role are compared together, so a change in either one logs the names as
            // an original and new pair.
            if (original.PersonId == PersonId && original.RoleId == RoleId)
                parameters.Add(new KeyValuePair<string, string>("Group/person", GetPersonNameOrRoleName(this)));
            else
            {
                parameters.Add(new KeyValuePair<string, string>("Group/person (original)", GetPersonNameOrRoleName(original)));
                parameters.Add(new KeyValuePair<string, string>("Group/person (new)", GetPersonNameOrRoleName(this)));
            }

            if (original.NodeId == NodeId)
                parameters.Add(new KeyValuePair<string, string>("Licenses belonging to the organization", GetOrganizationName(this)));
            else
            {
                parameters.Add(new KeyValuePair<string, string>("Licenses belonging to the organization (original)", GetOrganizationName(original)));
                parameters.Add(new KeyValuePair<string, string>("Licenses belonging to the organization (new)", GetOrganizationName(this)));
            }

            if (original.CanRead != CanRead)
            {
                parameters.Add(new KeyValuePair<string, string>("Allow read (original)", original.CanRead == 1 ? "Yes" : "No"));
                parameters.Add(new KeyValuePair<string, string>("Allow read (new)", CanRead == 1 ? "Yes" : "No"));
            }

            if (original.CanModify != CanModify)
            {
                parameters.Add(new KeyValuePair<string, string>("Allow change (original)", original.CanModify == 1 ? "Yes" : "No"));
                parameters.Add(new KeyValuePair<string, string>("Allow change (new)", CanModify == 1 ? "Yes" : "No"));
            }

            Mimerex.API.Common.AuditLog.LogAuditRecord(Mimerex.API.Common.AuditLog.MessageType.LogLicRightChanged, parameters, true);
        }

        /// <summary>
        /// When both PersonId and RoleId are set, the role name replaces the person text; with
        /// neither set, the result is an empty string. A person shows as the name followed by the
        /// login in parentheses.
        /// </summary>
        private string GetPersonNameOrRoleName(LicRight lr)
        {
            string result = string.Empty;
            if (lr.PersonId.HasValue)
            {
                tPerson person = tPerson.Get(lr.PersonId.Value);
                result = person.sPerson + " (" + person.LoginUpnOrSan + ")";
            }
            if (lr.RoleId.HasValue)
            {
                tRole role = tRole.GetById(lr.RoleId.Value);
                result = role.sRole;
            }

            return result;
        }

        /// <summary>
        /// A missing NodeId is logged as the literal text NULL instead of a node name.
        /// </summary>
        private string GetOrganizationName(LicRight lr)
        {
            string result = "NULL";
            if (lr.NodeId.HasValue)
                result = nodeService.GetNodeName(lr.NodeId.Value);

            return result;
        }
    }
}
