/*
 * Provides a debug button handler that, when clicked, raises an Update change notification on the
 * device, device group and design collection publishers in turn, each keyed by the string form of
 * Guid.Empty, then writes a marker line to the console. Nothing from the mouse event is used, and
 * the handler keeps no state between clicks.
 */
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.GroupsV2;
using ZenroRo.Elite.TotalClient.Abstractions.Jobs;
using ZenroRo.Elite.TotalClient.Abstractions.LoggingV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.JSInterop;
using System;
using System.Net.Http.Json;
using System.ComponentModel.DataAnnotations;
using ZenroRo.Elite.TotalClient.Abstractions;
using System.Threading.Tasks;
using System.Diagnostics;
using Microsoft.Extensions.Options;
using MermaidJS.Blazor;
namespace ZALNOTOR.UI.Components.Components.Debug;

public partial class Havoc : ComponentBase
{
	[Inject] public IDeviceEventPublisherServiceV2 deviceEventPublisherServiceV2 { get; set; } = null!;
	[Inject] public IDeviceGroupEventPublisherServiceV2 deviceGroupEventPublisherServiceV2 { get; set; } = null!;
	[Inject] public IDesignCollectionEventPublisherServiceV2 designCollectionEventPublisherServiceV2 { get; set; } = null!;
	[Inject] public ILoggerPublisherServiceV2 LoggerPublisherServiceV2 { get; set; } = null!;

	/// <summary>
	/// Runs entirely synchronously; none of the publisher calls is awaited, so any values they
	/// return are discarded.
	/// </summary>
	private Task ButtonClick(MouseEventArgs mouseEventArgs)
	{
		deviceEventPublisherServiceV2.OnDisplayDeviceChanged(
			Guid.Empty.ToString(),
			CrudOperations.Update
			);

		deviceGroupEventPublisherServiceV2.OnDeviceGroupChanged(
			Guid.Empty.ToString(),
			CrudOperations.Update
			);

		designCollectionEventPublisherServiceV2.OnDesignCollectionChanged(
			Guid.Empty.ToString(),
			CrudOperations.Update
			);

		Console.WriteLine("Havoc Clicked");

		// Returning a completed task keeps the Task-returning handler shape without needing an
		// async method.
		return Task.CompletedTask;
	}
}
