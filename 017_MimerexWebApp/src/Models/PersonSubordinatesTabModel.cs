/*
 * Subordinates tab: holds a grid of the shown person's subordinates, keyed by that person's id,
 * and the path of its partial view.
 */
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Models.Persons;

namespace Mimerex.WebApp.Models
{
    public class PersonSubordinatesTabModel : DetailBaseTabDetailModel
    {

        public const string TabName = "subordinates";
        public SubordinatesGrid Grid { get; set; }

        public PersonSubordinatesTabModel(PersonDetailsModel model)
        {
            Path = "~/Views/Person/Detail/_Subordinates.cshtml";
            Grid = new SubordinatesGrid(model.PersonDetail.iPersonId);

        }
    }
}
