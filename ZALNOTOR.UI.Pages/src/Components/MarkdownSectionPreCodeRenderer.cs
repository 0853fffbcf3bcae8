/*
 * Plugs a Markdig extension into the HTML renderer that replaces the stock code block renderer
 * with one writing each block as a pre/code pair with fixed classes. At render setup the extension
 * removes the default renderer and registers the replacement, which turns each option text into
 * class and id attributes.
 */
using Markdig;
using Markdig.Renderers;
using Markdig.Renderers.Html;
using Markdig.Syntax;

namespace ZALNOTOR.UI.Pages.Components;

internal class MarkdownSectionPreCodeExtension : IMarkdownExtension
{
    public void Setup(MarkdownPipelineBuilder pipeline)
    {
    }

    public void Setup(MarkdownPipeline pipeline, IMarkdownRenderer renderer)
    {
        // Renderers other than the HTML text renderer are left unchanged, so the extension has no
        // effect on them.
        if (renderer is not TextRendererBase<HtmlRenderer> htmlRenderer)
        {
            return;
        }

        // remove the CodeBlockRenderer
        CodeBlockRenderer? codeBlockRenderer = htmlRenderer.ObjectRenderers.FindExact<CodeBlockRenderer>();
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

/// <summary>
/// Writes a code block as &lt;pre&gt;&lt;code&gt;, with the classes and id of the options'
/// attribute texts (written as "{.class #id}") on the two tags.
/// </summary>
internal class MarkdownSectionPreCodeRenderer(MarkdownSectionPreCodeRendererOptions options) : HtmlObjectRenderer<CodeBlock>
{
    protected override void Write(HtmlRenderer renderer, CodeBlock obj)
    {
        renderer.EnsureLine();
        renderer.Write("<pre").Write(ToHtmlAttributes(options.PreTagAttributes)).Write("><code").Write(ToHtmlAttributes(options.CodeTagAttributes)).Write(">");
        // Writes the block's raw lines with their line endings and HTML-escaped, so characters
        // such as < appear as text.
        renderer.WriteLeafRawLines(obj, true, true);
        renderer.WriteLine("</code></pre>");
    }

    private static string ToHtmlAttributes(string? attributes)
    {
        // Example: "{.snippet .hljs-copy-wrapper}" gives class="snippet hljs-copy-wrapper" and no
        // id, while a null option such as CodeTagAttributes here yields an empty string. Tokens
        // without a leading dot or hash are dropped, and only the first hash token becomes the id.
        var tokens = (attributes ?? string.Empty).Trim('{', '}').Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var classes = string.Join(' ', tokens.Where(x => x.StartsWith('.')).Select(x => x[1..]));
        var id = tokens.Where(x => x.StartsWith('#')).Select(x => x[1..]).FirstOrDefault();
        return (classes.Length > 0 ? $" class=\"{classes}\"" : string.Empty) + (id is null ? string.Empty : $" id=\"{id}\"");
    }
}
