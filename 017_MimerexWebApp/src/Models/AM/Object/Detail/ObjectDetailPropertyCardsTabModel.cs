/*
 * Model for an object's property-cards tab. The constructor sets only the view path, leaving Cards
 * null and IsCommentForRecipientUsed false until the caller fills them.
 */
using Mimerex.WebApp.ViewModels.AM.Object;

namespace Mimerex.WebApp.Models.AM.Object.Detail
{
    public class ObjectDetailPropertyCardsTabModel : ObjectDetailBaseTabModel
    {
        public const string TabName = "propertyCards";
        public bool IsCommentForRecipientUsed { get; set; }
        public PropertyCardsViewModel Cards { get; set; }

        public ObjectDetailPropertyCardsTabModel(int objectId) : base(objectId)
        {
            Path = "~/Views/AM/Object/Detail/_PropertyCards.cshtml";
        }
    }
}
