using Markdig;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using ZALNOTOR.UI.Components.Information;

namespace ZALNOTOR.UI.Pages.Components;

/// <summary>
/// Shows a markdown document, given as Content or read from the static asset FromAsset, as HTML.
/// </summary>
public class MarkdownSection : ComponentBase
{
    private static readonly MarkdownPipeline Pipeline = new MarkdownPipelineBuilder()
        .UseAdvancedExtensions()
        .Use<MarkdownSectionPreCodeExtension>()
        .Build();

    private MarkupString html;

    [Parameter]
    public string? FromAsset { get; set; }

    [Parameter]
    public string? Content { get; set; }

    [Parameter]
    public EventCallback OnContentConverted { get; set; }

    [Inject]
    private IStaticAssetService StaticAssetService { get; set; } = null!;

    protected override async Task OnParametersSetAsync()
    {
        var markdown = Content ?? (FromAsset is null ? null : await StaticAssetService.GetAsync(FromAsset));
        html = new MarkupString(Markdown.ToHtml(markdown ?? string.Empty, Pipeline));
        await OnContentConverted.InvokeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "markdown-section");
        builder.AddContent(2, html);
        builder.CloseElement();
    }
}
