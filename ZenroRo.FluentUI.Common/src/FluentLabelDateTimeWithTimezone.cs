/*
 * Shows a UTC timestamp in the browser's local time inside a FluentLabel, as a span whose text and
 * title carry the same string. UpdateContentIfNeeded does the conversion and replaces ChildContent
 * only when that string changes. It runs on each parameter set and, when AutomaticUpdateInterval
 * is non-zero, from a ThrottleV2 callback. That callback is first raised after the first render
 * and raises itself again one second later until Dispose sets _disposed.
 */
using ZenroRo.Core.Tools;
using ZenroRo.Core.Tools.Abstractions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.FluentUI.AspNetCore.Components;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Security.Claims;

namespace ZenroRo.FluentUI.Common;
public class FluentLabelDateTimeWithTimezone : FluentLabel, IDisposable
{
	[Parameter]
	public TimeSpan AutomaticUpdateInterval { get; set; } = TimeSpan.FromSeconds(10); // Default value
	[Parameter]
	public DateTime? DateTimeUTC { get; set; }

	[Inject]
	private IBrowserTimeProvider BrowserTimeProvider { get; set; }

	private (string Title, string ContentText) _content = (null, null);

	private Core.Tools.Throttling.ThrottleV2 throttleV2;

	/// <summary>
	/// Volatile because Dispose writes it while the delay continuation reads it on another thread.
	/// </summary>
	private volatile bool _disposed;

	[Parameter]
	public DateTime Version { get; set; }

	protected override Task OnParametersSetAsync()
	{
		UpdateContentIfNeeded();
		return base.OnParametersSetAsync();
	}
	protected override async Task OnInitializedAsync()
	{
		// A zero interval turns off periodic refresh: throttleV2 stays null, so OnAfterRenderAsync
		// skips it and the text changes only on parameter sets.
		if (AutomaticUpdateInterval != TimeSpan.Zero)
		{
			throttleV2 = new Core.Tools.Throttling.ThrottleV2(AutomaticUpdateInterval, () => {
				Task.Delay(1000).ContinueWith(x =>
				{
					if (!_disposed)
						throttleV2.RaiseAsync();
				});
				UpdateContentIfNeeded();
				return Task.CompletedTask;
			});
		}

		await base.OnInitializedAsync();
	}
	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		if (firstRender && throttleV2 != null)
		{
			throttleV2.RaiseAsync();
		}
		await base.OnAfterRenderAsync(firstRender);
	}
	public void Dispose()
	{
		_disposed = true;
	}
	private void UpdateContentIfNeeded()
	{
		DateTime? localDateTime = DateTimeUTC.HasValue ? BrowserTimeProvider.UTCToLocalDateTime(DateTimeUTC.Value) : null;
		string displayText = localDateTime.HasValue ? localDateTime.Value.ToString() : string.Empty;
		string titleText = localDateTime.HasValue ? localDateTime.Value.ToString() : string.Empty;

		var newContent = (Title: displayText, ContentText: titleText);

		// The field starts as (null, null), so even a null DateTimeUTC, which gives two empty
		// strings, differs on the first call and still builds the content.
		if (newContent != _content)
		{
			_content = newContent;
			ChildContent = (builder) =>
			{
				builder.OpenElement(0, "span");
				builder.AddAttribute(1, "title", titleText);
				builder.AddContent(2, displayText);
				builder.CloseElement();
			};

			InvokeAsync(StateHasChanged);
		}
	}
}
