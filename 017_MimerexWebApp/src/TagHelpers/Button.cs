/*
 * Renders mimerex-button as fluent-anchor-button when a non-blank href is given, and as
 * fluent-button otherwise. Appearance and size are always written from their enum names, with
 * outline and medium as defaults. Only the anchor form gets href, and only the button form gets
 * type and an optional form attribute. The icon-only and disabled flags become valueless
 * attributes when true. The caller's child content is placed inside unchanged.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Razor.TagHelpers;

namespace Mimerex.WebApp.TagHelpers
{
    [HtmlTargetElement("mimerex-button", TagStructure = TagStructure.NormalOrSelfClosing)]
    public class Button : TagHelper
    {
        [HtmlAttributeName("href")]
        public string Href { get; set; }

        [HtmlAttributeName("type")]
        public ButtonType Type { get; set; }

        [HtmlAttributeName("appearance")]
        public ButtonAppearance Appearance { get; set; } = ButtonAppearance.outline;

        [HtmlAttributeName("size")]
        public ButtonSize Size { get; set; } = ButtonSize.medium;

        [HtmlAttributeName("icon-only")]
        public bool IconOnly { get; set; }

        [HtmlAttributeName("disabled")]
        public bool Disabled { get; set; }

        [HtmlAttributeName("form")]
        public string Form { get; set; }

        [HtmlAttributeName("class")]
        public string Class { get; set; }

        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            // A whitespace-only href counts as absent, so href=" " renders a fluent-button.
            var isAnchor = !string.IsNullOrWhiteSpace(Href);

            output.TagName = isAnchor ? "fluent-anchor-button" : "fluent-button";
            // This forces an end tag even when the markup used the self-closing form, so the child
            // content has a place to go.
            output.TagMode = TagMode.StartTagAndEndTag;

            // The enum member name becomes the attribute value as written, e.g. the default gives
            // appearance="outline". Enum names must therefore match the values the fluent element
            // expects.
            output.Attributes.SetAttribute("appearance", Appearance.ToString());
            output.Attributes.SetAttribute("size", Size.ToString());

            if (isAnchor)
            {
                output.Attributes.SetAttribute("href", Href);
            }
            else
            {
                // Type has no initializer, so an unset type writes the name of the ButtonType
                // member whose value is 0.
                output.Attributes.SetAttribute("type", Type.ToString());

                if (!string.IsNullOrWhiteSpace(Form))
                {
                    output.Attributes.SetAttribute("form", Form);
                }
            }

            if (IconOnly)
            {
                // A TagHelperAttribute with only a name is written as a minimized attribute, so
                // the output is icon-only and not icon-only="true".
                output.Attributes.Add(new TagHelperAttribute("icon-only"));
            }

            if (Disabled)
            {
                output.Attributes.Add(new TagHelperAttribute("disabled"));
            }

            if (!string.IsNullOrWhiteSpace(Class))
            {
                // No class attribute is written at all when Class is blank.
                output.Attributes.SetAttribute("class", Class);
            }

            // The child markup is rendered here and set as HTML, so it is not encoded a second
            // time.
            var childContent = await output.GetChildContentAsync();
            output.Content.SetHtmlContent(childContent);
        }
    }
}
