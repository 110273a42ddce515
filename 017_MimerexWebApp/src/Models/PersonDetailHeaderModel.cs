/*
 * Fills the header block of the person detail page in one pass, from the loaded person and the
 * flags passed in. Inside a modal the asset view type is fixed to grid. Otherwise it calls the
 * same display-type lookup as the asset tab, which can store a preference for the current user the
 * first time it runs.
 */
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Infrastructure;

namespace Mimerex.WebApp.Models
{
    public class PersonDetailHeaderModel : DetailBaseHeaderInfoModel
    {
        public PersonDetailHeaderModel(PersonDetailsModel model, bool hasUnconfirmedAssets, bool hasUnconfirmedDocuments, bool isInModal)
        {
            Path = "~/Views/Person/Detail/_Header.cshtml";
            Name = model.PersonDetail.sPerson;
            PersonDetail = model.PersonDetail;
            this.hasAnyUnconfirmedAssets = hasUnconfirmedAssets;
            this.hasAnyUnconfirmedDocuments = hasUnconfirmedDocuments;
            assetCheckInModal = isInModal;

            if (isInModal)
                ViewType = (int)MyAssetDisplayModel.Type.Grid;
            else
                ViewType = PersonAssetTabModel.GetMyAssetDisplayType();

            // The start-chat action is offered only when the person's IsFromAad flag is set.
            ShowStartChat = model.PersonDetail.IsFromAad;

            // Points to the Person controller's Detail action for this person, with no tab
            // parameter.
            Url = UrlHelper.Action("Detail", "Person", new { id = model.PersonDetail.iPersonId });

        }

        public Database.tPerson PersonDetail { get; set; }
        public bool hasAnyUnconfirmedAssets { get; set; }

        public bool hasAnyUnconfirmedDocuments { get; set; }
        public bool assetCheckInModal { get; set; }

        public int ViewType { get; set; }

        public bool ShowStartChat { get; set; }

    }
}
