/*
 * Renders the mimerex-badge tag as a fluent-badge element, always with start and end tags.
 * Appearance, color, shape and size come from the matching attribute when one is given, or
 * otherwise from defaults chosen by Intent. The class attribute is copied only when it is not
 * blank, and the tag's child content is rendered inside.
 */
using Microsoft.AspNetCore.Razor.TagHelpers;
using System.Threading.Tasks;

namespace Mimerex.WebApp.TagHelpers;

[HtmlTargetElement("mimerex-badge", TagStructure = TagStructure.NormalOrSelfClosing)]
public class Badge : TagHelper
{
  [HtmlAttributeName("intent")]
  public BadgeIntent Intent { get; set; }

  [HtmlAttributeName("appearance")]
  public string Appearance { get; set; }

  [HtmlAttributeName("color")]
  public string Color { get; set; }

  [HtmlAttributeName("shape")]
  public string Shape { get; set; }

  [HtmlAttributeName("size")]
  public string Size { get; set; }

  [HtmlAttributeName("class")]
  public string Class { get; set; }

  public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
  {
    output.TagName = "fluent-badge";
    output.TagMode = TagMode.StartTagAndEndTag;

    // Only detailTab has its own defaults; any other intent gets filled, brand, circular, medium,
    // so detailTab with color "danger" yields filled, danger, circular, small.
    var (defaultAppearance, defaultColor, defaultShape, defaultSize) = Intent switch
    {
      BadgeIntent.detailTab => ("filled", "informative", "circular", "small"),
      _ => ("filled", "brand", "circular", "medium")
    };

    // Only a null attribute falls back to the default, so an empty string is written through as
    // given.
    output.Attributes.SetAttribute("appearance", Appearance ?? defaultAppearance);
    output.Attributes.SetAttribute("color", Color ?? defaultColor);
    output.Attributes.SetAttribute("shape", Shape ?? defaultShape);
    output.Attributes.SetAttribute("size", Size ?? defaultSize);

    if (!string.IsNullOrWhiteSpace(Class))
    {
      output.Attributes.SetAttribute("class", Class);
    }

    var content = await output.GetChildContentAsync();
    output.Content.SetHtmlContent(content);
  }
}
