/*
 * Grid column for nullable UTC DateTime values. It shows each value in the browser's local time as
 * a Humanizer phrase, wrapped in a link when HrefProperty yields a URL. The raw cell content gives
 * the full local date and time instead.
 */
using ZenroRo.Core.Tools;
using ZenroRo.Core.Tools.Abstractions;
using Humanizer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components.Utilities;
using System.Linq.Expressions;

namespace ZenroRo.FluentUI.Common;

public class PropertyColumnDateTimeUTC<TGridItem> : PropertyColumn<TGridItem, DateTime?>
{
	[Inject]
	private IBrowserTimeProvider BrowserTimeProvider { get; set; }

	[Parameter]
	public Expression<Func<TGridItem, string>>? HrefProperty { get; set; }

	private Func<TGridItem, DateTime?>? compiledPropertyExpression;
	private Func<TGridItem, string>? compiledPropertyExpressionURL { get; set; }

	protected override Task OnParametersSetAsync()
	{
		// Compiled on every parameter set so that a new Property or HrefProperty expression takes
		// effect; CellContent and RawCellContent depend on this having run.
		compiledPropertyExpression = Property.Compile();

		if (HrefProperty != null)
		{
			compiledPropertyExpressionURL = HrefProperty?.Compile();
		}

		return base.OnParametersSetAsync();
	}

	protected override void CellContent(RenderTreeBuilder builder, TGridItem item)
	{
		DateTime? value = compiledPropertyExpression!(item);
		string? href = null;
		if (HrefProperty != null)
		{
			href = compiledPropertyExpressionURL(item);
		}
		var display = !value.HasValue ? string.Empty : BrowserTimeProvider.UTCToLocalDateTime(value.Value).Humanize();

		// When the selector returns null, the cell shows plain text instead of a link with no
		// target.
		if (href != null)
		{
			RenderFragment childContent = x =>
			{
				x.OpenElement(0, "a");
				x.AddAttribute(1, "href", href);
				x.AddContent(2, display);
				x.CloseElement();
			};
			builder.AddContent(0, childContent);
		}
		else
		{
			builder.AddContent(0, display);
		}
	}

	protected override string RawCellContent(TGridItem item)
	{
		DateTime? rawValue = compiledPropertyExpression!(item);
		// Uses ToString rather than Humanize, so this text is the absolute local time; a null
		// value gives an empty string.
		return rawValue.HasValue ? BrowserTimeProvider.UTCToLocalDateTime(rawValue.Value).ToString() : string.Empty;
	}
}
