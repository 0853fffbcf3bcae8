/*
 * Renders a fixed 300 by 100 pixel Fluent UI card holding a construction worker emoji, a
 * construction sign emoji and a paragraph saying the page is under construction. It has no
 * parameters or state, so every render produces the same tree.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;
using Emojis = Microsoft.FluentUI.AspNetCore.Components.Emojis;

namespace ZALNOTOR.UI.Components.Components;

public class UnderConstruction : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentCard>(0);
        builder.AddComponentParameter(1, "Width", "300px");
        builder.AddComponentParameter(2, "Height", "100px");
        // Inside the child fragment, sequence numbers continue from the outer builder, running 4
        // to 10. They are literal and unique, so the diff can match nodes across renders.
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(card =>
        {
            // Each FluentEmoji is typed by its emoji class and also receives an instance of that
            // class as its Value parameter.
            card.OpenComponent<FluentEmoji<Emojis.PeopleBody.Color.Light.ConstructionWorker>>(4);
            card.AddComponentParameter(5, "Value", new Emojis.PeopleBody.Color.Light.ConstructionWorker());
            card.CloseComponent();
            card.AddMarkupContent(6, "\r\n    ");
            card.OpenComponent<FluentEmoji<Emojis.TravelPlaces.Color.Default.Construction>>(7);
            card.AddComponentParameter(8, "Value", new Emojis.TravelPlaces.Color.Default.Construction());
            card.CloseComponent();
            card.AddMarkupContent(9, "\r\n    ");
            card.AddMarkupContent(10, "<p>This page is currently under construction. Please check back later.</p>");
        }));
        builder.CloseComponent();
    }
}
