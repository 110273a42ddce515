/*
 * Builds the model for the "propertyCards" tab of an object detail page. Cards are loaded only
 * when the current principal has InsiderPreview. Otherwise an empty cards view model is returned
 * at once, without calling either service or checking the token. In the preview path, the object
 * service decides whether comment-for-recipient is used for this single object, the property cards
 * service then loads the cards, and that flag is copied onto them.
 */
using Mimerex.WebApp.Service.AM.Object.TabDetails.Interfaces;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.ViewModels.AM.Object;
using Mimerex.WebApp.Service.AM.Object.Detail.Interfaces;

namespace Mimerex.WebApp.Service.AM.Object.TabDetails
{
    public class ObjectPropertyCardsTabDetailService : IObjectTabDetailService
    {
        private readonly IPropertyCardsService propertyCardsService;
        private readonly IObjectsService objectsService;

        public ObjectPropertyCardsTabDetailService(
            IPropertyCardsService propertyCardsService,
            IObjectsService objectsService
            )
        {
            this.propertyCardsService = propertyCardsService;
            this.objectsService = objectsService;
        }

        public string TabName => "propertyCards";
		
        public async Task<DetailBaseTabDetailModel> CreateTabDetailAsync(ObjectDetailContentModel model, CancellationToken cancellationToken)
        {
            var result = new ObjectDetailPropertyCardsTabModel(model.Id);

            if (!PersonPrincipal.Current.InsiderPreview)
            {
                result.Cards = new PropertyCardsViewModel();
                return result;
            }

            result.IsCommentForRecipientUsed = objectsService.IsCommentForRecipientUsed([model.Id]);
			
            result.Cards = await propertyCardsService.GetPropertyCardsAsync(model.Id, cancellationToken);
            // This copy must follow the await, because GetPropertyCardsAsync supplies a new Cards
            // object that would replace any flag set earlier.
            result.Cards.IsCommentForRecipientUsed = result.IsCommentForRecipientUsed;

            return result;
        }
    }
}
