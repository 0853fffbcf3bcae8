/*
 * A routed demo page that shows a list of records through the DataFetcherComponent base. Records
 * live in a static list. A button adds one record, then asks the base to fetch again.
 * GetDataBackgroundAsync returns a copy of the list, and BuildRenderTree renders whatever snapshot
 * the base currently holds. Before that, SetDataFetcherOptionsAsync sets an empty default value
 * and a one-second throttle.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.FluentUI.Common;

#pragma warning disable 1591

namespace ZALNOTOR.UI.Pages.Pages.Application
{
	[Route("/example-data-fetcher-page")]
	public class ExampleDataFetcherPage : DataFetcherComponent<ValueList<ExampleDataFetcherPage.MyDataWrapper>>
	{
		/// <summary>
		/// Because the field is static, every instance of this page in the process reads and
		/// appends to the same list. It starts with ten identical rows.
		/// </summary>
		private static List<MyDataWrapper> _data = new List<MyDataWrapper>
		{
		    new MyDataWrapper("Test", 123, "123 Test St"),
		    new MyDataWrapper("Test", 123, "123 Test St"),
		    new MyDataWrapper("Test", 123, "123 Test St"),
		    new MyDataWrapper("Test", 123, "123 Test St"),
		    new MyDataWrapper("Test", 123, "123 Test St"),
		    new MyDataWrapper("Test", 123, "123 Test St"),
		    new MyDataWrapper("Test", 123, "123 Test St"),
		    new MyDataWrapper("Test", 123, "123 Test St"),
		    new MyDataWrapper("Test", 123, "123 Test St"),
		    new MyDataWrapper("Test", 123, "123 Test St")
		};

		/// <summary>
		/// A positional record, so rows with the same three values compare equal; the ten seed rows
		/// are all equal to each other.
		/// </summary>
		public record MyDataWrapper(string Name, double Age, string Address);

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.AddMarkupContent(0, "<h3>ExampleDataFetcherPage</h3>\r\n");
			builder.OpenComponent<FluentButton>(1);
			builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ButtonTestData));
			builder.AddAttribute(3, "ChildContent", (RenderFragment)(contentBuilder => contentBuilder.AddContent(4, "Test Data")));
			builder.CloseComponent();
			builder.AddMarkupContent(5, "\r\n");
			builder.OpenComponent<ButtonsAutomaticRefresh>(6);
			// Passes this page as the only IAutomaticRefresh target for the refresh buttons.
			builder.AddComponentParameter(7, "AutomaticRefreshers", new IAutomaticRefresh[] { this });
			builder.CloseComponent();

			// Content is added below the buttons only when the base has a snapshot to give.
			var snapshot = GetDataSnapshot();
			if (snapshot is not null)
			{
				builder.AddContent(8, DTOBlazorExtensions.RenderDTO(snapshot));
			}
		}

		private void ButtonTestData(MouseEventArgs mouseEventArgs)
		{
			_data.Add(new MyDataWrapper("Test", 123, "123 Test St"));
			// The returned task is not awaited, so the click handler finishes without waiting for
			// the fetch.
			ManualRefreshDataAsync(); // This will refresh the data we return from GetDataBackgroundAsync
        }

		protected override Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
		{
			// An empty ValueList is the value used when no fetched data is present yet.
			options.DefaultValue = new ValueList<MyDataWrapper>();
			options.AutomaticRefreshThrottleTimeSpan = TimeSpan.FromSeconds(1);
            // Passes the adjusted options on to the base, so any handling it does still runs after
            // these two settings.
            return base.SetDataFetcherOptionsAsync(options);
        }

		protected override Task<ValueList<MyDataWrapper>> GetDataBackgroundAsync(CancellationToken cancellationToken)
		{
			// Here we can asynchronously fetch data from a service or file, etc.
			// Since we simply use a list here, we just return a task with the list
			return Task.FromResult((ValueList<MyDataWrapper>)_data.ToArray());
		}
	}
}
