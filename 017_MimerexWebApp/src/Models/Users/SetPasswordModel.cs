/*
 * Carries a new password, typed twice, for one person, and tells whether that person came from
 * Active Directory. The person is loaded lazily by PersonId.
 */
using System.ComponentModel.DataAnnotations;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models.Users
{
    public class SetPasswordModel
    {
        public SetPasswordModel()
        {
        }

        public SetPasswordModel(int personId)
        {
            PersonId = personId;
            Person = tPerson.Get(personId);
        }

        public int PersonId { get; set; }

        private tPerson _person;

        private tPerson Person
        {
            get
            {
                if (_person == null)
                {
                    // A model built with the parameterless constructor has no person yet, so the
                    // first read loads one from PersonId.
                    _person = tPerson.Get(PersonId);
                }
                return _person;
            }
            set
            {
                _person = value;
            }
        }

        public bool IsFromAd => !string.IsNullOrEmpty(Person.sPersonAdGuid);

        /// <summary>
        /// NoTrim on both fields keeps leading and trailing spaces in the typed passwords.
        /// </summary>
        [NoTrim]
        public string NewPassword { get; set; }

        [NoTrim]
        public string NewPasswordAgain { get; set; }
    }
}
