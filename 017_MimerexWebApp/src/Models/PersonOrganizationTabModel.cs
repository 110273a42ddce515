/*
 * Organization tab of the person detail page. Account is set only when both the person and the
 * person's account exist; otherwise it stays null for the view.
 */
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Persons;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models
{
    public class PersonOrganizationTabModel : DetailBaseTabDetailModel
    {
        public const string TabName = "organization";
        public tAccount Account { get; set; }

        public PersonOrganizationTabModel(PersonDetailsModel model)
        {
            Path = "~/Views/Person/Detail/_Organization.cshtml";

            if (model.PersonDetail != null && model.PersonDetail.Account != null)
            {
                Account = model.PersonDetail.Account;
            }
            
        }
    }
}
