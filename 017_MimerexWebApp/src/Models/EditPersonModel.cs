/*
 * Loads, searches and saves people and their group memberships for a person edit form, using
 * Dapper over a connection scope from ConnectionScope.Get. The static helpers supply the form: a
 * blank or stored person, the manager-choice suggestions, the groups the manager may hand out, and
 * the edited person's current direct groups. Execute is the save path. Inside one transaction it
 * audits field changes, then updates or inserts the person. Next it applies each posted group
 * checkbox through AddPersonToGroup or RemovePersonFromGroup, refreshes the rights and manager
 * data with stored procedures, and commits.
 */
using Dapper;
using Dapper.Contrib.Extensions;
using Mimerex.API.Utils;
using Mimerex.PortalLibs;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// Derives from the tPerson entity so the posted form can be written back as the row itself. It
    /// adds only the form's extra inputs: the password, the group checkboxes and the create and
    /// popup flags.
    /// </summary>
    public class EditPersonModel : tPerson
    {
        #region Validations
        [Required]
        [Display(Name = "Person", ResourceType = typeof(Localization))]
        public override string sPerson { get; set; }
        [Required]
        [Display(Name = "sPersonLogin", ResourceType = typeof(Localization))]
        public override string sPersonLogin { get; set; }
        #endregion

        /// <summary>
        /// Hashed into sPersonPswd by Execute; NoTrim keeps leading or trailing spaces in the hash
        /// input.
        /// </summary>
        [NoTrim]
        public string Password { get; set; }

        [Ignore]
        public List<EditPersonCheckBoxList> RolesCheckBoxes { get; set; }

        [Ignore]
        public bool CreatingPerson { get; set; }

        public bool Popup { get; set; }



        /// <summary>
        /// Id 0 means a new person, so an empty model is returned for the create form. Otherwise
        /// the stored row is mapped onto the model, or null comes back if no row has that id.
        /// </summary>
        public static EditPersonModel GetPerson(int id)
        {
            if (id == 0)
            {
                return new EditPersonModel();
            }

            using (ScopeInfo scope = ConnectionScope.Get())
            {
                EditPersonModel result = scope.Connection.Query<EditPersonModel>(@"
                    SELECT * FROM tPerson WHERE iPersonId = @iPersonId", new { iPersonId = id }, scope.Transaction).SingleOrDefault();
                return result;
            }
        }

        /// <summary>
        /// True only when the signed-in person is a direct manager of personId in PersonManager.
        /// With no matching row, SingleOrDefault yields false.
        /// </summary>
        public static bool CanEditPerson(int personId)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<bool>(@"
SELECT TOP 1 1 FROM PersonManager WHERE ManagerPersonId = @currentPersonId and EmployeePersonId = @personId", new { personId = personId, currentPersonId = PersonPrincipal.CurrentPersonId }, scope.Transaction).SingleOrDefault();
            }
        }

        public static async Task<IEnumerable<dynamic>> GetNewManagerComboBoxItemsAsync(int editId, int managerId, string pattern, CancellationToken cancellationToken)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // A null search text becomes empty so the stored procedure always receives a value
                // for @sample.
                pattern ??= "";
                // Placeholder {0} is the signed-in person and {1} is the person being edited.
                // Candidates are the signed-in person's employees who are not already employees of
                // the edited person, the signed-in person, and the edited person's current
                // manager, excluding the edited person. The IDENTITY column keeps the order
                // spPersonSearch returns, capped at 50. The join then adds each portrait hash.
                var sql = string.Format(@"
CREATE TABLE #SuggestNewManager
(
    PersonId INT,
    PersonEmail NVARCHAR(255),
    PersonEmail2 NVARCHAR(255),
    DisplayLine1 NVARCHAR(MAX),
    DisplayLine2 NVARCHAR(MAX),
    DisplaySingleLine NVARCHAR(MAX),

    [Order] int IDENTITY
)

INSERT INTO #SuggestNewManager
  exec spPersonSearch @sample = @pattern, @accountId = NULL, @guest = 1, @personId = NULL, @where = '
                    AND p.iPersonId in
                        (SELECT DISTINCT EmployeePersonId 
                         FROM PersonManager 
                         WHERE ManagerPersonId = {0}
                            AND EmployeePersonId NOT IN (SELECT EmployeePersonId FROM PersonManager WHERE ManagerPersonId = {1}
                        ) 
                        union select iPersonId FROM tPerson where iPersonId = {0}
                        union SELECT liPersonManagerPersonId from tPerson where iPersonId = {1}
                    )
                    AND p.iPersonId != {1}', @top = 50

SELECT
S.PersonId,
S.PersonEmail,
S.PersonEmail2,
S.DisplayLine1,
S.DisplayLine2,
S.DisplaySingleLine,
PersonPortraitHash
FROM #SuggestNewManager S
JOIN tPerson P ON S.PersonId = P.iPersonId
ORDER BY S.[Order] ASC
", PersonPrincipal.CurrentPersonId, editId, managerId);



                // Buffered reads every row before the scope is disposed at the end of the using
                // block, so the caller can enumerate the result afterwards.
                IEnumerable<dynamic> result = await scope.Connection.QueryAsync(new CommandDefinition(sql, new { pattern }, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));

                return result;
            }
        }

        /// <summary>
        /// Row shape for the role query; isChecked is not selected, so it stays false.
        /// </summary>
        class RolesModel
        {
            public int iRoleId { get; set; }

            public string sRole { get; set; }

            public bool isChecked { get; set; }
        }

        /// <summary>
        /// Returns the groups the given manager may assign, keyed by role id with the role name as
        /// value.
        /// </summary>
        public static Dictionary<int, string> GetCheckBoxRoles(int managerId)
        {
            Dictionary<int, string> roleCheckBoxes = new Dictionary<int, string>();
            List<RolesModel> roles = null;
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // The recursive CTE pairs each ordinary (behavior 1), non-everyone role with every
                // role it is nested in, including itself at level 1. The final select keeps the
                // manager's direct memberships whose role, or a role containing it, has a
                // tSlaRights row. It drops roles that sit inside any parent of another behavior.
                roles = scope.Connection.Query<RolesModel>(@"
                    WITH Roles(ParentRole, ChildRole, [Level])
                    AS
                    (
                        SELECT R.iRoleId, R.iRoleId, 1
                        FROM tRole R
                        WHERE R.RoleBehaviorId = 1
                            AND R.bRoleEveryone = 0
                    
                        UNION ALL
                
                        SELECT RR.liRoleRoleRoleId, R1.ChildRole, R1.[Level] + 1
                        FROM Roles R1
                            JOIN tRoleRole RR ON R1.ParentRole = RR.liRoleRoleMemberRoleId
                            JOIN tRole R ON R.iRoleId = RR.liRoleRoleRoleId
                        WHERE R.bRoleEveryone = 0
                            AND R1.[Level] < 50 -- maximalni vypocet zanoreni do 50 urovni, pak uz je to asi zacykleni
                    )
                    SELECT DISTINCT R.iRoleId, R.sRole
                    FROM tRolePerson RP
                        INNER JOIN tRole R ON R.iRoleId = RP.liRolePersonRoleId
                        LEFT JOIN (SELECT DISTINCT ParentRole, ChildRole FROM Roles) AS RT ON RP.liRolePersonRoleId = RT.ChildRole
                        INNER JOIN tSlaRights SR ON SR.liSlaRightsRoleId = RT.ParentRole
                    WHERE RP.liRolePersonPersonId = @ManagerId
                            AND R.RoleBehaviorId = 1
                            AND R.bRoleEveryone = 0
                            AND RP.liRolePersonIncludedRoleId IS NULL
                            AND NOT EXISTS --Nenabizet skupiny ze kterych plyne clenstvi v systemovych skupinach
                            (
                                SELECT 1
                                FROM Roles AS RolesIn
                                    LEFT JOIN tRole AS tRoleIn ON tRoleIn.iRoleId = RolesIn.ParentRole
                                WHERE RolesIn.ChildRole = R.iRoleId
                                    AND tRoleIn.RoleBehaviorId != 1
                            )
                    ORDER BY sRole", new { ManagerId = managerId }, scope.Transaction).ToList();
            }

            // Dictionary.Add throws on a repeated key; the DISTINCT in the query returns each id
            // and name pair once.
            foreach (var role in roles)
            {
                roleCheckBoxes.Add(role.iRoleId, role.sRole);
            }
            return roleCheckBoxes;
        }

        /// <summary>
        /// Only direct memberships are returned. Rows with liRolePersonIncludedRoleId set come from
        /// nested groups, so they are left out and cannot be toggled by a checkbox.
        /// </summary>
        public static List<int> GetEditedPersonRoles(int editedId)
        {
            List<int> result;
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                result = scope.Connection.Query<int>(@"
                    SELECT liRolePersonRoleId FROM tRolePerson WHERE liRolePersonPersonId = @EditedId AND liRolePersonIncludedRoleId IS NULL", new { EditedId = editedId }, scope.Transaction).ToList();
            }
            return result;
        }

        /// <summary>
        /// Both the audit lookup and the insert apply the same filters. The audit record is
        /// therefore written only when a row is actually inserted.
        /// </summary>
        public void AddPersonToGroup(int personId, int roleId)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // LEFT JOIN on tPerson keeps the role row even if the person id has no match. The
                // audit text then gets an empty name and login.
                string sqlQuery = @"               
                   SELECT P.sPerson, ISNULL(P.sPersonLogin, P.SamAccountName) sPersonLogin, R.sRole
                    FROM tRole R
                    LEFT JOIN tPerson P ON P.iPersonId = @PersonId
                   WHERE iRoleId=@RoleId
                    AND bRoleEveryone=0
                    AND RoleBehaviorId <> @registeredUsers
                    AND NOT EXISTS(SELECT * FROM tRolePerson WHERE liRolePersonRoleId=@RoleId AND liRolePersonPersonId=@PersonId)";

                // Unlike LogChange, this audit record is written at once rather than queued on the
                // scope.
                var items = scope.Connection.Query(sqlQuery, new { roleId = roleId, personId = personId, registeredUsers = RoleBehaviorId.RegisteredUsers }, scope.Transaction);

                if (items.Count() != 0)
                {
                    Dictionary<string, string> userProperties = new Dictionary<string, string>();

                    userProperties.Add("Group/person", items.First().sPerson + " (" + items.First().sPersonLogin + ")");
                    userProperties.Add("Group name", items.First().sRole);

                    API.Common.AuditLog.LogAuditRecord(API.Common.AuditLog.MessageType.Change_Group_AddingMember, userProperties);
                }

                // Inserting through a SELECT from tRole makes the call a no-op for the everyone
                // group, for registered-users groups, and for an existing membership, so repeating
                // it adds no duplicate.
                scope.Connection.Execute(@"
                    INSERT INTO tRolePerson (liRolePersonRoleId, liRolePersonPersonId)
                    SELECT iRoleId, @PersonId
                    FROM tRole
                    WHERE iRoleId=@RoleId
                    AND bRoleEveryone=0
                    AND RoleBehaviorId <> @registeredUsers
                    AND NOT EXISTS(SELECT * FROM tRolePerson WHERE liRolePersonRoleId=@RoleId AND liRolePersonPersonId=@PersonId)", new
                {
                    PersonId = personId,
                    RoleId = roleId,
                    registeredUsers = RoleBehaviorId.RegisteredUsers
                }, scope.Transaction);
            }
        }
        /// <summary>
        /// Mirrors AddPersonToGroup: the audit lookup and the delete share their filters, so a
        /// removal is logged only when a row is deleted.
        /// </summary>
        public void RemovePersonFromGroup(int personId, int roleId)
        {

            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // Only a direct membership matches. The NOT EXISTS makes the query return nothing
                // when the role is a registered-users role.
                string sqlQuery = @"               
                   SELECT P.sPerson, ISNULL(P.sPersonLogin, P.SamAccountName) sPersonLogin, R.sRole
                    FROM tRolePerson RP
                    LEFT JOIN tPerson P ON P.iPersonId = RP.liRolePersonPersonId
                    LEFT JOIN tRole R ON R.iRoleId = RP.liRolePersonRoleId
                   WHERE liRolePersonRoleId=@RoleId AND liRolePersonPersonId=@PersonId AND liRolePersonIncludedRoleId IS NULL
                    AND NOT EXISTS (SELECT * FROM tRolePerson AS rp INNER JOIN tRole AS r ON r.iRoleId=rp.liRolePersonRoleId WHERE rp.liRolePersonRoleId=@RoleId
                    AND liRolePersonPersonId=@PersonId AND r.RoleBehaviorId = @registeredUsers)";

                var items = scope.Connection.Query(sqlQuery, new { roleId = roleId, personId = personId, registeredUsers = RoleBehaviorId.RegisteredUsers }, scope.Transaction);

                if (items.Count() != 0)
                {
                    Dictionary<string, string> userProperties = new Dictionary<string, string>();

                    userProperties.Add("Group/person", items.First().sPerson + " (" + items.First().sPersonLogin + ")");
                    userProperties.Add("Group name", items.First().sRole);

                    API.Common.AuditLog.LogAuditRecord(API.Common.AuditLog.MessageType.Change_Group_RemovingMember, userProperties);
                }

                // Deletes the direct membership row under the same conditions. This keeps people
                // in the registered-users group and leaves nested memberships in place.
                scope.Connection.Execute(@"
                    DELETE FROM tRolePerson
                    WHERE liRolePersonRoleId=@RoleId AND liRolePersonPersonId=@PersonId AND liRolePersonIncludedRoleId IS NULL
                    AND NOT EXISTS (SELECT * FROM tRolePerson AS rp INNER JOIN tRole AS r ON r.iRoleId=rp.liRolePersonRoleId WHERE rp.liRolePersonRoleId=@RoleId
                    AND liRolePersonPersonId=@PersonId AND r.RoleBehaviorId = @registeredUsers)", new
                {
                    PersonId = personId,
                    RoleId = roleId,
                    registeredUsers = RoleBehaviorId.RegisteredUsers
                }, scope.Transaction);
            }
        }

        /// <summary>
        /// Builds one audit entry for a single changed field. Writing it is queued as a
        /// notification on the connection scope instead of being done here.
        /// </summary>
        private void LogChange(string personName, int personId, string propertyName, string originalValue, string newValue)
        {
            List<KeyValuePair<string, string>> userProperties = new List<KeyValuePair<string, string>>(4)
            {
                new KeyValuePair<string, string>("Name", personName)
                , new KeyValuePair<string, string>("ID", personId.ToString())
                , new KeyValuePair<string, string>("Property name", propertyName)
                , new KeyValuePair<string, string>("Original value", originalValue)
                , new KeyValuePair<string, string>("New value", newValue)
            };

            using (ScopeInfo scope = ConnectionScope.Get())
            {
                scope.AddNotification(new DelayedNotification.Notification(() =>
                 {
                     API.Common.AuditLog.LogAuditRecord(API.Common.AuditLog.MessageType.Change_Person_Modify, userProperties);
                 }));
            }
        }

        /// <summary>
        /// Compares the posted values with the stored row, so it must run before the UPDATE in
        /// Execute. Afterwards the stored row would already match. Each differing field gives its
        /// own audit entry, labelled with the person's original name.
        /// </summary>
        private void FindChangesAndLog()
        {
            tPerson originalPerson = Get(this.iPersonId);

            if (sPersonLogin != originalPerson.sPersonLogin)
            {
                LogChange(originalPerson.sPerson, this.iPersonId, "sPersonLogin", originalPerson.sPersonLogin, this.sPersonLogin);
            }
            if (sPerson != originalPerson.sPerson)
            {
                LogChange(originalPerson.sPerson, this.iPersonId, "sPerson", originalPerson.sPerson, this.sPerson);
            }
            if (sPersonEmail != originalPerson.sPersonEmail)
            {
                LogChange(originalPerson.sPerson, this.iPersonId, "sPersonEmail", originalPerson.sPersonEmail, this.sPersonEmail);
            }
            if (sPersonPhone != originalPerson.sPersonPhone)
            {
                LogChange(originalPerson.sPerson, this.iPersonId, "sPersonPhone", originalPerson.sPersonPhone, this.sPersonPhone);
            }
            if (sPersonMobile != originalPerson.sPersonMobile)
            {
                LogChange(originalPerson.sPerson, this.iPersonId, "sPersonMobile", originalPerson.sPersonMobile, this.sPersonMobile);
            }
            if (sPersonDepartment != originalPerson.sPersonDepartment)
            {
                LogChange(originalPerson.sPerson, this.iPersonId, "sPersonDepartment", originalPerson.sPersonDepartment, this.sPersonDepartment);
            }
            if (sPersonWorkPosition != originalPerson.sPersonWorkPosition)
            {
                LogChange(originalPerson.sPerson, this.iPersonId, "sPersonWorkPosition", originalPerson.sPersonWorkPosition, this.sPersonWorkPosition);
            }
            if (liPersonManagerPersonId != originalPerson.liPersonManagerPersonId)
            {
                // ToString on each side lets a change to or from no manager appear in the log as
                // an empty value.
                LogChange(originalPerson.sPerson, this.iPersonId, "liPersonManagerPersonId", originalPerson.liPersonManagerPersonId.ToString(), this.liPersonManagerPersonId.ToString());
            }
        }

        /// <summary>
        /// Saves the form: an edit when iPersonId is nonzero, a create otherwise. Group checkboxes
        /// and the manager and rights procedures are then applied in the same transaction.
        /// </summary>
        public void Execute()
        {
            // An empty password still gets hashed, so sPersonPswd is always set. On an edit the
            // UPDATE below does not write sPersonPswd or PersonBehaviorId, so they only affect a
            // newly inserted row.
            Password ??= "";
            this.sPersonPswd = WebPerson.CalculateSha1(Password);
            this.PersonBehaviorId = 1;


            using ScopeInfo scope = ConnectionScope.Get();
            // Everything below, including audit lookups and group changes, runs before the single
            // commit at the end.
            scope.BeginTransaction();

            if (iPersonId != 0)
            {
                // Must run before the UPDATE, while the database still holds the old values to
                // compare against.
                FindChangesAndLog();

                // EDIT
                scope.Connection.Execute(@"
                    UPDATE tPerson SET sPersonLogin = @PersonLogin,
                    sPerson = @PersonName,
                    sPersonEmail = @PersonEmail, 
                    sPersonPhone = @PersonPhone, 
                    sPersonMobile = @PersonMobile,
                    sPersonDepartment = @PersonDepartment, 
                    sPersonWorkPosition = @PersonWorkPosition,
                    liPersonManagerPersonId = @PersonManagerPersonId
                    WHERE iPersonId = @PersonId", new
                {
                    PersonLogin = this.sPersonLogin,
                    PersonName = this.sPerson,
                    PersonEmail = this.sPersonEmail,
                    PersonPhone = this.sPersonPhone,
                    PersonMobile = this.sPersonMobile,
                    PersonDepartment = this.sPersonDepartment,
                    PersonWorkPosition = this.sPersonWorkPosition,
                    PersonManagerPersonId = this.liPersonManagerPersonId,
                    PersonId = this.iPersonId,
                }, scope.Transaction);
            }
            else
            {
                // CREATE

                if (this.liPersonManagerPersonId > 0)
                {
                    // A new person takes the account of the chosen manager. With no manager (null
                    // or 0) the account already on the model is kept.
                    this.liAccountId = EditPersonModel.GetPerson((int)this.liPersonManagerPersonId).liAccountId;
                }

                this.dPersonCreated = DateTime.UtcNow;
                // Dapper.Contrib writes the generated key back into iPersonId. The
                // registered-users insert, the audit entry and the group changes below all rely on
                // that id.
                scope.Connection.Insert<tPerson>(this, scope.Transaction);

                // add to everyone group
                scope.Connection.Query<int>(@"
insert into tRolePerson (liRolePersonRoleId,liRolePersonPersonId)
    select r.iRoleId, @personId 
    from tRole r
    where r.RoleBehaviorId = @registeredUsers"
    , new
                {
                    personId = this.iPersonId,
                    registeredUsers = RoleBehaviorId.RegisteredUsers
                }, scope.Transaction);
                // Runs after the registered-users membership exists, so the new person's row is
                // already in tRolePerson.
                tRole.RolePersonIncluded_Grow();

                List<KeyValuePair<string, string>> userProperties = new List<KeyValuePair<string, string>>(4)
                {
                    new KeyValuePair<string, string>("Name", this.sPerson)
                    , new KeyValuePair<string, string>("Email", this.sPersonEmail)
                    , new KeyValuePair<string, string>("Login", this.sPersonLogin)
                    , new KeyValuePair<string, string>("ID", this.iPersonId.ToString())
                };

                // Queued on the scope like LogChange, rather than written before the transaction
                // completes.
                scope.AddNotification(new DelayedNotification.Notification(() =>
                {
                    API.Common.AuditLog.LogAuditRecord(API.Common.AuditLog.MessageType.Create_Person, userProperties);
                }));
            }

            // A null list means no checkboxes were posted, so memberships and the section rights
            // cache are left untouched. The manager procedure still runs below.
            if (RolesCheckBoxes != null)
            {
                foreach (var group in RolesCheckBoxes)
                {
                    // Memberships are read again for each checkbox, so every decision sees the
                    // adds and removals already made in this loop.
                    List<int> editedPersonRoles = GetEditedPersonRoles(this.iPersonId);
                    // Only a checkbox that disagrees with the stored state triggers a change. A
                    // checked box already held, or an unchecked box not held, does nothing.
                    if (group.isChecked && !editedPersonRoles.Contains(group.iRoleId))
                    {
                        AddPersonToGroup(this.iPersonId, group.iRoleId);
                    }
                    else if (!group.isChecked && editedPersonRoles.Contains(group.iRoleId))
                    {
                        RemovePersonFromGroup(this.iPersonId, group.iRoleId);
                    }
                }

                // Runs after all membership changes so the section rights cache reflects the final
                // groups.
                scope.Connection.Execute("spUpdateHdSectionRightsCache", null, scope.Transaction, null, CommandType.StoredProcedure);
            }
            // Runs on every save because both edit and create can change liPersonManagerPersonId.
            scope.Connection.Execute("spUpdatePersonManager", null, scope.Transaction, null, CommandType.StoredProcedure);

            // zapisem
            scope.CommitTransaction();
        }
    }
}
