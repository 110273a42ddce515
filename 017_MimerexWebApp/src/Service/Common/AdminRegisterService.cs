/*
 * Sets up the first administrator of the system. CheckForAdmin reports whether anyone already
 * holds a system-admin or level-2 administrator role behavior. ValidateAdmin checks a requested
 * username and password and writes each problem into the MVC model state. CreateAdmin makes the
 * person, gives it the admin roles, resets the registration counter and sets the password, all
 * inside one transaction. It returns the new person id, which AddSlasToAdmin takes to grant SLA
 * and solver rights on every section.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Admin.Rights;
using Mimerex.WebApp.Models.Rights;
using Mimerex.WebApp.Models.Sections;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Service.SD.Interfaces;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Service.Common
{
    public class AdminRegisterService : IAdminRegisterService
    {
        private readonly IAdminRegisterRepository adminRegisterRepository;
        private readonly ISectionService sectionService;
        private readonly IRoleRepository roleRepository;
        private readonly ISpecialPersonTypeService specialPersonTypeService;

        public AdminRegisterService(IAdminRegisterRepository adminRegisterRepository, ISectionService sectionService, IRoleRepository roleRepository, ISpecialPersonTypeService specialPersonTypeService)
        {
            this.adminRegisterRepository = adminRegisterRepository;
            this.sectionService = sectionService;
            this.roleRepository = roleRepository;
            this.specialPersonTypeService = specialPersonTypeService;
        }

        public bool CheckForAdmin()
        {
            // Collects the members of roles that carry either behavior; a single member is enough
            // for true.
            var allAdmins = roleRepository.GetAllMembersInSystemRoles(new[] { API.Common.Model.Database.RoleBehavior.BehaviorId.CanHave_System_Admin, API.Common.Model.Database.RoleBehavior.BehaviorId.CanHave_Administrator_L2 });
            return allAdmins.Any();
        }

        /// <summary>
        /// Runs every check without stopping at the first failure, so all problems reach the form
        /// at once. It returns false if any check failed. Username errors go under "Username" and a
        /// missing password under "Password"; all other password problems are joined with newlines
        /// into one "Password2" entry.
        /// </summary>
        public bool ValidateAdmin(ModelStateDictionary ModelState, string username, string password, string passwordAgain)
        {
            bool noErorr = true;
            List<string> tempList = new();

            if (string.IsNullOrEmpty(username))
            {
                ModelState.AddModelError("Username", Resources.Localization.FieldIsMandatory2);
                noErorr = false;
            }

            // The login lookup runs only when a username was given; if a person with that login
            // already exists, the name is rejected.
            if (!string.IsNullOrEmpty(username) && API.Common.Person.GetByLogin(username) != null)
            {
                ModelState.AddModelError("Username", Resources.Localization.UsernameErorr);
                noErorr = false;
            }

            if (string.IsNullOrEmpty(password))
            {
                ModelState.AddModelError("Password", Resources.Localization.FieldIsMandatory2);
                noErorr = false;
            }

            if (string.IsNullOrEmpty(passwordAgain))
            {
                tempList.Add(Resources.Localization.FieldIsMandatory2);
                noErorr = false;
            }

            // Also fires when only one of the two fields was filled in. Two nulls compare equal
            // and add no mismatch here.
            if (password != passwordAgain)
            {
                tempList.Add(Resources.Localization.PasswordMismatch + ".");
                noErorr = false;
            }

            // The same minimum of 8 is passed into the message format, so the text shows the
            // enforced length; for example "Ab1!x" (5 chars) fails.
            if (!string.IsNullOrEmpty(password) && password.Length < 8)
            {
                tempList.Add(string.Format(Resources.Localization.CantSetPassword_Length, 8));
                noErorr = false;
            }

            // String.Contains is ordinal and case-sensitive: username "admin" rejects "xadmin1!A",
            // but "Admin" inside a password does not match.
            if (!string.IsNullOrEmpty(password) && !string.IsNullOrEmpty(username) && password.Contains(username))
            {
                tempList.Add(Resources.Localization.CantSetPassword_Name);
                noErorr = false;
            }

            // Requires all four character groups: upper, lower, digit and anything else.
            // "Passw0rd" reaches charCount 3 (no symbol) and is rejected, while "Passw0rd!"
            // reaches 4.
            if(!string.IsNullOrEmpty(password))
            {
                int charCount = 0;
                if (password.Any(char.IsUpper))
                {
                    charCount++;
                }
                if (password.Any(char.IsLower))
                {
                    charCount++;
                }
                if (password.Any(char.IsDigit))
                {
                    charCount++;
                }
                // Any character that is not a letter or a digit counts here, spaces and
                // punctuation included.
                if (password.Any((char ch) => !char.IsLetterOrDigit(ch)))
                {
                    charCount++;
                }
                if(charCount != 4)
                {
                    tempList.Add(Resources.Localization.CantSetPassword_CharGroup);
                    noErorr = false;
                }
            }

            if (tempList.Any())
            {
                ModelState.AddModelError("Password2", string.Join("\n", tempList));
            }

            return noErorr;

        }

        /// <summary>
        /// All steps share one connection-scope transaction. The audit record is handed to the
        /// scope as a delayed notification rather than being written directly.
        /// </summary>
        public int CreateAdmin(string userName, string password)
        {
            int userId;

            using (ScopeInfo scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();
                // The username is passed for both of the first two arguments.
                userId = API.Common.Person.Create(userName, userName, null, null, null);
                var roleToAddToAdmin = adminRegisterRepository.GetRoleIdsForAdmin();
                API.Common.Person.AddToGroup(userId, roleToAddToAdmin);

                // Records the AllowRegistration value before the next step sets it to 0, so the
                // audit shows the value it had before.
                var userProperties = new List<KeyValuePair<string, string>>(4)
                {
                    new KeyValuePair<string, string>("Name", userName),
                    new KeyValuePair<string, string>("Login", userName),
                    new KeyValuePair<string, string>("ID", userId.ToString()),
                    new KeyValuePair<string, string>("AllowRegistrationCounter", DbProperty.AllowRegistration.ToString()),
                };
                scope.AddNotification(new DelayedNotification.Notification(() => API.Common.AuditLog.LogAuditRecord(API.Common.AuditLog.MessageType.SystemAdminCreated, userProperties)));

                // Must stay after the property list is built, or the audit entry would capture 0.
                DbProperty.AllowRegistration = 0;

                PersonPrincipal.ChangePassword(userId, password);

                scope.CommitTransaction();
            }


            return userId;
        }
        /// <summary>
        /// Grants the SLA with the lowest id and a main-solver right, with requester role
        /// "everyone", on every section localized for the database locale. Both grants are recorded
        /// under the system special person. Section ids are joined with commas, so sections 1, 4
        /// and 7 become "1,4,7".
        /// </summary>
        public void AddSlasToAdmin(int adminId)
        {
            var sections = sectionService.GetAllLocalized(API.Common.Locale.GetDatabaseLocaleId());
            SectionRight.AddOUpdateSlaRight(new Models.Slas.EditSlaRightsModel()
            {
                SectionIds = string.Join(",", sections.Select(s => s.iHdSectionId)),
                Type = TypeEnum.Section,
                liSlaRightsSlaId = sectionService.GetSlaWithLowestId().iSlaId,
                SectionRightsMemberId = adminId,
                IsPerson = true

            }, specialPersonTypeService.GetSystem().iPersonId);

            SectionRight.AddOrUpdateRight(new EditRightsModel()
            {
                SectionIds = string.Join(",", sections.Select(s => s.iHdSectionId)),
                Type = TypeEnum.Section,
                MainSolver = true,
                SectionRightsMemberId = adminId,
                IsPerson = true,
                RequesterRoleId = EditRightsModel.GetRoleEveryone(),
                liHdSectionRightsPersonId = adminId
            }, specialPersonTypeService.GetSystem().iPersonId);
        }
    }
}
