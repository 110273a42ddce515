/*
 * Holds small view models: suggestion rows for account and scan-profile pickers, a role checkbox
 * item, and a shared person model. SharedPersonModel is built from a tPerson record, looking up
 * the company name through the linked account. After Validate, it writes its contact fields back
 * onto a stored or given tPerson, or onto a help-desk ticket's user fields.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Dapper.Contrib.Extensions;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;

namespace Mimerex.WebApp.Models
{
    public class SuggestAccountModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsCertified { get; set; }
        public SuggestionRowType RowType { get; set; }

        /// <summary>
        /// Without the optional arguments, a row is an uncertified entry of type Result.
        /// </summary>
        public SuggestAccountModel(int id, string name, bool isCertified = false, SuggestionRowType rowType = SuggestionRowType.Result)
        {
            Name = name;
            Id = id;
            IsCertified = isCertified;
            RowType = rowType;
        }
    }

    public class SuggestScanProfileModel
    {
        public int Id { get; set; }
        public string Name { get; set; }

        public SuggestScanProfileModel()
        {
        }
    }

    public class EditPersonCheckBoxList
    {
        public EditPersonCheckBoxList()
        {
        }

        public EditPersonCheckBoxList(int iRoleId, string sRole, bool isChecked)
        {
            this.iRoleId = iRoleId;
            this.sRole = sRole;
            this.isChecked = isChecked;
        }

        public int iRoleId
        {
            get;
            set;
        }
        public string sRole
        {
            get;
            set;
        }
        public bool isChecked
        {
            get;
            set;
        }
    }

    public class SharedPersonModel
    {
        /// <summary>
        /// The company is read from the linked account's sAccount, not from the person's own
        /// company field, and stays null when liAccountId has no value.
        /// </summary>
        public SharedPersonModel(tPerson person)
        {
            this.expanded = false;

            this.name = person.sPerson;
            this.email = person.sPersonEmail;
            this.phone = person.sPersonPhone;
            this.mobile = person.sPersonMobile;
            this.department = person.sPersonDepartment;
            this.office = person.sPersonOffice;
            this.workPosition = person.sPersonWorkPosition;
            this.additionalContacts = person.mPersonContact;
            if (person.liAccountId.HasValue)
            {
                using (var scope = ConnectionScope.Get())
                {
                    // The scope's transaction is passed in, so the account is read inside whatever
                    // transaction the scope holds.
                    tAccount account = scope.Connection.Get<tAccount>(person.liAccountId, scope.Transaction);
                    this.company = account.sAccount;
                }
            }
        }

        public SharedPersonModel()
        {
        }

        /// <summary>
        /// Edits the record of the currently signed-in person, whose id comes from
        /// PersonPrincipal.CurrentPersonId.
        /// </summary>
        public tPerson GetSharedPerson()
        {
            return GetSharedPerson(PersonPrincipal.CurrentPersonId);
        }

        /// <summary>
        /// Loads the person by id and overwrites it with this model's values; the changed entity is
        /// returned but not written to the database here, so the caller must persist it.
        /// </summary>
        public tPerson GetSharedPerson(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                var person = scope.Connection.Get<tPerson>(id, scope.Transaction);
                return GetSharedPerson(person);
            }
        }

        /// <summary>
        /// Every field is overwritten, including with null or empty values, and the same instance
        /// that was passed in is returned. The company goes into sPersonCompany, so a model built
        /// from a person with a linked account copies that account's name onto the person.
        /// </summary>
        public tPerson GetSharedPerson(tPerson person)
        {
            if (person == null)
                throw new ArgumentException("Person not found.");

            person.sPerson = this.name;
            person.sPersonEmail = this.email;
            person.sPersonPhone = this.phone;
            person.sPersonMobile = this.mobile;
            person.sPersonOffice = this.office;
            person.sPersonDepartment = this.department;
            person.sPersonWorkPosition = this.workPosition;
            person.mPersonContact = this.additionalContacts;
            person.sPersonCompany = this.company;

            return person;
        }


        /// <summary>
        /// Only the name is required. On failure expanded is set to true; on success it is left as
        /// it was.
        /// </summary>
        public bool Validate()
        {
            if (string.IsNullOrEmpty(name))
            {
                expanded = true;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies the same nine fields onto the ticket's user fields without validating them first.
        /// </summary>
        public void FillTicketFields(API.Common.Model.Database.tHdTicket ticket)
        {
            ticket.sHdTicketUser = this.name;
            ticket.sHdTicketUserEmail = this.email;
            ticket.sHdTicketUserPhone = this.phone;
            ticket.sHdTicketUserMobile = this.mobile;
            ticket.sHdTicketUserOffice = this.office;
            ticket.sHdTicketUserDepartment = this.department;
            ticket.sHdTicketUserWorkPosition = this.workPosition;
            ticket.mHdTicketUserContact = this.additionalContacts;
            ticket.sHdTicketUserCompany = this.company;
        }

        /// <summary>
        /// The display label is taken from the Localization.Person resource.
        /// </summary>
        [Display(ResourceType = typeof(Localization), Name = nameof(Localization.Person))]
        public string name { get; set; }

        public string email { get; set; }

        public string phone { get; set; }

        public string mobile { get; set; }

        public string company { get; set; }

        public string department { get; set; }

        public string office { get; set; }

        public string workPosition { get; set; }

        public string additionalContacts { get; set; }

        /// <summary>
        /// The tPerson constructor sets this to false, and it is set to true when Validate fails.
        /// </summary>
        public bool expanded { get; set; }
    }
}
