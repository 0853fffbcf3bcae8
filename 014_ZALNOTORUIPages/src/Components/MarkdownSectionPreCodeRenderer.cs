using Markdig;
using Markdig.Renderers;
using Markdig.Renderers.Html;
using Markdig.Syntax;

namespace ZALNOTOR.UI.Pages.Components;

internal class MarkdownSectionPreCodeExtension : IMarkdownExtension
{
    /// <summary>
    /// Nothing changes at parse time. Only rendering is replaced.
    /// </summary>
    public void Setup(MarkdownPipelineBuilder pipeline)
    {
    }

    public void Setup(MarkdownPipeline pipeline, IMarkdownRenderer renderer)
    {
        // Non-HTML renderers keep their default code block output.
        if (renderer is not TextRendererBase<HtmlRenderer> htmlRenderer)
        {
            return;
        }

        // remove the CodeBlockRenderer
        CodeBlockRenderer? codeBlockRenderer = htmlRenderer.ObjectRenderers.FindExact<CodeBlockRenderer>();
        // Removed first so the built-in renderer cannot still take code blocks ahead of the
        // replacement. FindExact ignores subclasses.
        if (codeBlockRenderer != null)
        {
            htmlRenderer.ObjectRenderers.Remove(codeBlockRenderer);
        }

        // insert the MarkdownSectionPreCodeRenderer
        htmlRenderer.ObjectRenderers.AddIfNotAlready(new MarkdownSectionPreCodeRenderer(
            // Classes .snippet and .hljs-copy-wrapper are necessary for MarkdowmSectionGithubNotationRendered to function as expected.
            new MarkdownSectionPreCodeRendererOptions
            {
                PreTagAttributes = "{.snippet .hljs-copy-wrapper}"
            }));
    }
}

internal class MarkdownSectionPreCodeRendererOptions
{
    public string? PreTagAttributes { get; set; }

    public string? CodeTagAttributes { get; set; }
}
