/*
 * Assembles a person's detail page. LoadDetail builds the header, which settles the active tab,
 * and then creates the model for that one tab only. HasUnconfirmedAssets and
 * HasUnconfirmedDocuments must be set before LoadDetail is called, because it passes them on to
 * the header and to the asset tab.
 */
using System.Net;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models
{
    public class PersonDetailContentModel : DetailBaseContentModel
    {

        public PersonDetailsModel PersonDetail { get; set; }

        public bool IsInModal { get; set; }
        public bool HasUnconfirmedAssets { get;  set; }

        public bool HasUnconfirmedDocuments { get; set; }

        public void LoadDetail(PersonDetailsModel personModel, string tab,bool modal)
        {      
            Id = personModel.PersonDetail.iPersonId;
            PersonDetail = personModel;


            var personHeader = new PersonHeaderDetailModel();
            // The header checks the requested tab against the tabs visible to the current user and
            // falls back to "general", so ActiveTab is always one of the loaded tab names.
            personHeader.LoadHeader(personModel,tab, HasUnconfirmedAssets, HasUnconfirmedDocuments, modal);
            
            ActiveTab = personHeader.ActiveTab;
            IsInModal = modal;


            // IsInModal is assigned before this call because the asset tab model reads it.
            TabDetail = LoadTabDetail();

        }

        public override DetailBaseTabDetailModel LoadTabDetail()
        {

            // The names match the TabName constants of the tab models. Any other name is answered
            // with 400 Bad Request.
            switch (ActiveTab)
            {
                case "general":
                    return new PersonGeneralTabModel(PersonDetail);
                case "organization":
                    return new PersonOrganizationTabModel(PersonDetail);
                case "subordinates":
                    return new PersonSubordinatesTabModel(PersonDetail);
                case "asset":
                    return new PersonAssetTabModel(PersonDetail, IsInModal, HasUnconfirmedAssets);
                case "documents":
                    return new PersonDocumentTabModel();
                default:
                    throw new CustomHttpException(HttpStatusCode.BadRequest);
            }

        }

    }
}
