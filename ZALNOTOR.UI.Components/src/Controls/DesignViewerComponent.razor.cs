using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using Microsoft.JSInterop;
using System.Threading.Channels;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;

namespace ZALNOTOR.UI.Components.Components.Controls;

public partial class DesignViewerComponent : ComponentBase
{
	#region Dependancy Injection
	[Inject] private IDesignCollectionEditorServiceV2 designCollectionEditorService { get; set; } = null!;
	[Inject] private ILogger<DesignViewerComponent> logger { get; set; } = null!;
	[Inject] public ZenroRo.Elite.TotalClient.Abstractions.Navigation.IEliteNavigationService eliteNavigationService { get; set; } = null!;
	#endregion

	#region Properties
	public List<ControlSelector> selectableControls = new List<ControlSelector>();
	ControlSelector _selectedControl;
	DesignDTOV2 lastdesign;
	string backgroundimagesrc = string.Empty;
	readonly List<string> unrenderableTypes = new List<string>();

	//The design to be shown and percieved
	[Parameter]
	public required DesignDTOV2 Design { get; set; }

	//Should the control be able to be slected
	[Parameter]
	public bool EnableSelection { get; set; } = true;

	//The control that is selected
	[Parameter]
	public ControlSelector? SelectedControl
	{
		get => _selectedControl;
		set
		{
			if (_selectedControl == value)
			{
				return;
			}


			//Ensure that the new value is one of the selectable components once the list has been built
			if (value is not null && lastdesign is not null)
			{
				// Equality here is record value equality, so an equal copy of a listed selector is
				// accepted too.
				if (!SelectableControls.Any(x => x == value))
				{
					throw new InvalidOperationException("SelectedControl not in list of SelectableControls");
				}
			}

			_selectedControl = value;

			// Not awaited, so the parent handler may still be running when the setter returns.
			SelectedControlChanged.InvokeAsync(value);
		}
	}

	//A handler that is called whenever the selected control changes
	[Parameter]
	public EventCallback<ControlSelector> SelectedControlChanged { get; set; }

	[Parameter]
	public EventCallback<IReadOnlyList<ControlSelector>> SelectableControlsChanged { get; set; }

	//Read-only view of the selectable controls
	public IReadOnlyList<ControlSelector> SelectableControls
	{
		get => selectableControls;
	}
	#endregion

	#region Overrides
	protected override void OnInitialized()
	{
		base.OnInitialized();
	}

	protected override async Task OnParametersSetAsync()
	{
		//Determine if we have never initialized or if the design itself has changed
		if (lastdesign != Design)
		{
			if (Design != null)
			{
				lastdesign = Design;

				await InitEverything(CancellationToken.None);
			}
		}

		await base.OnParametersSetAsync();
	}

	#endregion

	#region Methods

	/// <summary>
	/// Converts a 1-based number to spreadsheet-style letters: 1 gives A, 26 gives Z, 27 gives AA,
	/// 28 gives AB. Zero or negative input gives an empty string.
	/// </summary>
	public static string IntToLetters(int value)
	{
		string result = string.Empty;
		// Decrementing before each digit is what makes this bijective base 26, so there is no zero
		// letter.
		while (--value >= 0)
		{
			result = (char)('A' + value % 26) + result;
			value /= 26;
		}
		return result;
	}

	/// <summary>
	/// Rebuilds the background source and the lettered widget list for the current design.
	/// </summary>
	async Task InitEverything(CancellationToken cancellationToken)
	{
		if (Design is null)
		{
			throw new ArgumentNullException("Design is null");
		}

		backgroundimagesrc = eliteNavigationService.GetDesignCollectionMedia(Design.Background.MediaUUID);

		//Create the selectable
		var _selectableControls = Design.Controls
			.Where(x => x.ControlType == ControlTypesV2.Widget)
			.OrderByDescending(x => x.Location.Width * x.Location.Height)
			.Select((x, i) => new ControlSelector(Letter: IntToLetters(i + 1), Name: x.Name, Control: x, DesignControlEncodedKey: designCollectionEditorService.EncodeDesignControlKey(x)))
			.ToList();

		//Set the selectable
		selectableControls.Clear();

		// With selection off the list stays empty, so no overlays are drawn and
		// SelectableControlsChanged is not raised.
		if (EnableSelection)
		{
			selectableControls.AddRange(_selectableControls);

			await SelectableControlsChanged.InvokeAsync(selectableControls);
		}

		//Ensure that if SelectedComponent is not null that its within the selectable components
		if (SelectedControl is not null)
		{
			// Clears a selection the new list no longer holds; with selection off this always
			// clears it.
			if (!SelectableControls.Any(x => x == SelectedControl))
			{
				SelectedControl = null;
			}
		}
	}

	#endregion

}

public record ControlSelector(string Letter, string Name, ControlDTOV2 Control, string DesignControlEncodedKey);
