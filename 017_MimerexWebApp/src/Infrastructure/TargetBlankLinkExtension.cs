/*
 * Makes non-image Markdown links open in a new tab by swapping Markdig's stock link renderer for a
 * subclass that adds target and rel attributes, then delegates.
 */
using Markdig;
using Markdig.Renderers;
using Markdig.Renderers.Html;
using Markdig.Renderers.Html.Inlines;
using Markdig.Syntax.Inlines;

namespace Mimerex.WebApp.Infrastructure
{
    public class TargetBlankLinkExtension : IMarkdownExtension
    {
        /// <summary>
        /// No parser changes are needed; only rendering is altered.
        /// </summary>
        public void Setup(MarkdownPipelineBuilder pipeline) { }

        public void Setup(MarkdownPipeline pipeline, IMarkdownRenderer renderer)
        {
            if (renderer is HtmlRenderer htmlRenderer)
            {
                var linkRenderer = htmlRenderer.ObjectRenderers.FindExact<LinkInlineRenderer>();
                if (linkRenderer != null)
                {
                    // Removing the stock renderer leaves the subclass as the only link renderer;
                    // if none was found, links render unchanged.
                    htmlRenderer.ObjectRenderers.Remove(linkRenderer);
                    htmlRenderer.ObjectRenderers.Add(new TargetBlankLinkInlineRenderer());
                }
            }
        }

        private class TargetBlankLinkInlineRenderer : LinkInlineRenderer
        {
            protected override void Write(HtmlRenderer renderer, LinkInline link)
            {
                if (link.IsImage)
                {
                    base.Write(renderer, link);
                    return;
                }

                var attrs = link.GetAttributes();
                // IfNotExist keeps any target or rel already set on the link.
                attrs.AddPropertyIfNotExist("target", "_blank");
                attrs.AddPropertyIfNotExist("rel", "noopener noreferrer");

                base.Write(renderer, link);
            }
        }
    }
}
