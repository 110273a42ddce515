/*
 * Sets up the detail page shell for an object or a template: a fixed empty-state icon and
 * localized prompt, plus the requested tab and tab mode, which defaults to RelationsMap.
 */
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models.AM.Object.Detail
{
    public class ObjectDetailModel : DetailBaseModel
    {
        public bool IsTemplate { get; set; }
        public DetailTabMode TabMode { get; set; }

        public ObjectDetailModel(int? id, string tab, string name, bool isTemplate, DetailTabMode tabMode = DetailTabMode.RelationsMap)
        {
            // A null id gives an empty string here, since a nullable int without a value formats
            // as empty.
            Id = id.ToString();
            EmptyDetailIconName = "phone_laptop_20_regular";
            EmptyDetailText = Localization.ChooseObjectYouWantToWorkWith;
            Type = DetailType.Object;
            Tab = tab;
            TabMode = tabMode;
            Name = name;
            IsTemplate = isTemplate;
        }
    }
}
