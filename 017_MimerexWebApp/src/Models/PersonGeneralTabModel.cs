/*
 * Holds the person record for the general tab and decides once, in the constructor, whether the
 * manager is shown.
 */
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models
{
    public class PersonGeneralTabModel : DetailBaseTabDetailModel
    {
        public const string TabName = "general";

        public tPerson Person { get; set; }

        public bool ShowManager { get; set; }

        public PersonGeneralTabModel(PersonDetailsModel model)
        {
            Path = "~/Views/Person/Detail/_General.cshtml";
            Person = model.PersonDetail;
            ShowManager = ShouldShowManager();
        }

        /// <summary>
        /// The manager is shown when the viewer is in the same account as the person or has the
        /// person as a subordinate, and in either case can also read the manager's person record.
        /// </summary>
        private bool ShouldShowManager()
        {
            return (PersonPrincipal.CurrentPerson.liAccountId == Person.liAccountId 
                    || PersonPrincipal.CurrentPerson.HaveSubordinate(Person.iPersonId))
                && PersonPrincipal.CurrentPerson.CanReadPerson(Person.liPersonManagerPersonId);
        }
    }

}
