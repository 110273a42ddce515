/*
 * Markdig extension that makes rendered HTML links open in a new browser tab. During renderer
 * setup it replaces the standard link renderer with a subclass that adds target and rel attributes
 * before normal rendering. Images pass through unchanged.
 */
using Markdig;
using Markdig.Renderers;
using Markdig.Renderers.Html;
using Markdig.Renderers.Html.Inlines;
using Markdig.Syntax.Inlines;

namespace Mimerex.API.AI.Infrastructure
{
    public class TargetBlankLinkExtension : IMarkdownExtension
    {
        public void Setup(MarkdownPipelineBuilder pipeline) { }

        public void Setup(MarkdownPipeline pipeline, IMarkdownRenderer renderer)
        {
            // Non-HTML renderers, such as a plain-text renderer, are left untouched.
            if (renderer is not HtmlRenderer htmlRenderer) return;

            var existing = htmlRenderer.ObjectRenderers.FindExact<LinkInlineRenderer>();

            // If no standard link renderer is registered, nothing is replaced.
            if (existing != null)
            {
                htmlRenderer.ObjectRenderers.Remove(existing);
                htmlRenderer.ObjectRenderers.Add(new TargetBlankLinkInlineRenderer());
            }
        }

        private class TargetBlankLinkInlineRenderer : LinkInlineRenderer
        {
            protected override void Write(HtmlRenderer renderer, LinkInline link)
            {
                // Image syntax is also a LinkInline, so it is skipped here to avoid adding link
                // attributes to img tags.
                if (link.IsImage)
                {
                    base.Write(renderer, link);
                    return;
                }

                var attributes = link.GetAttributes();
                // Attributes already set on the link are kept, because they are added only if not
                // present.
                attributes.AddPropertyIfNotExist("target", "_blank");
                attributes.AddPropertyIfNotExist("rel", "noopener noreferrer");

                base.Write(renderer, link);
            }
        }
    }
}
