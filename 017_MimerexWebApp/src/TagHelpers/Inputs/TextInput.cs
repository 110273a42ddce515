using Mimerex.WebApp.Resources;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Razor.TagHelpers;

namespace Mimerex.WebApp.TagHelpers.Inputs
{
	/// <summary>
	/// A Tag Helper that renders a specialized HTML text input (e.g. password, email)
	/// wrapped in the Fluent UI base input structure with integrated labels and validation points.
	/// </summary>
	[HtmlTargetElement("mimerex-textinput", TagStructure = TagStructure.NormalOrSelfClosing)]
	public class TextInput : MimerexInputTagHelperBase
	{
		/// <summary>
		/// A placeholder string that will be inserted as the <c>placeholder</c> HTML attribute into the text input field.
		/// </summary>
		[HtmlAttributeName("placeholder")]
		public string? Placeholder { get; set; }

		/// <summary>
		/// The maximum amount of allowed text in this text box. If zero then it is not applied.
		/// </summary>
		[HtmlAttributeName("max-length")]
		public int MaxLength { get; set; }

		/// <summary>
		/// Determines which HTML text input type is rendered (e.g., standard 'text', 'url', 'number', 'date').
		/// </summary>
		[HtmlAttributeName("type")]
		public string? Type { get; set; }

		/// <summary>
		/// A regular expression that limits input values by a specific string pattern.
		/// Further regex implementation can be provided by <code>asp-pattern</code>
		/// in this component inside the attribute. In that case values from this
		/// attributes are going to be rewritten.
		/// </summary>
		[HtmlAttributeName("pattern")]
		public string? Pattern { get; set; }

		/// <summary>
		/// Tells the base class to capture the element's inner markup so it can be placed inside
		/// the rendered text input.
		/// </summary>
		protected override bool UsesChildContent => true;

		protected override IHtmlContent BuildInput()
		{
			var textBox = new TagBuilder("fluent-text-input");

			ApplyCommonInputAttributes(textBox);

			if (!string.IsNullOrEmpty(Placeholder))
				textBox.MergeAttribute("placeholder", Placeholder);

			// Zero or a negative value leaves out maxlength, so the field has no length limit.
			if (MaxLength > 0)
				textBox.MergeAttribute("maxlength", MaxLength.ToString());

			if (!string.IsNullOrEmpty(Type))
				textBox.MergeAttribute("type", Type);
			// A pattern also switches the validation message to the localized wrong-format text,
			// so only inputs with a pattern show it.
			if (!string.IsNullOrEmpty(Pattern))
			{
				textBox.MergeAttribute("pattern", Pattern);
				PatternValidationMessage = Localization.WrongFormat;
			}

			// A null For or a null model renders an empty value rather than leaving the attribute
			// off.
			textBox.MergeAttribute("value", For?.Model?.ToString() ?? "");

			// Empty or whitespace-only child content is dropped, so a self-closing tag and an
			// empty tag render the same.
			if (CapturedChildContent is null || CapturedChildContent.IsEmptyOrWhiteSpace)
			{
				return textBox; // Just return <fluent-text-input>
			}

			textBox.InnerHtml.AppendHtml(CapturedChildContent); // Append the original children inside the tag

			return textBox;
		}
	}
}
