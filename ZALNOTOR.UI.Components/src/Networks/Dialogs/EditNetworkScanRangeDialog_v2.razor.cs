/*
 * Holds an editable copy of a network range for the dialog's form. The constructor copies each
 * field from the DTO. Name and code are marked as required for validation.
 */
using ZenroRo.Elite.TotalClient.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.Networks;
using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.Networks.Dialogs;
internal class NetworkRangeMutable
	{
		internal NetworkRangeMutable(NetworkRangeDTOV2 networkRange)
		{
			NewName = networkRange.NetworkRangeName;
			NewNotes = networkRange.NetworkRangeNotes;
			NewCode = networkRange.NetworkRangeCode;
			NewStart = networkRange.IPAddressStartScan;
			NewEnd = networkRange.IPAddressEndScan;

			// Ports are shown as one text field, for example 80 and 443 become "80, 443".
			NewRange = string.Join(", ", networkRange.ScanPorts);
			NewAutoPorts = networkRange.UseDefaultPorts;
			NewAutoScan = networkRange.IncludedInAutoScanning;
			NewLocalNet = networkRange.AutoSenseLocalNetork;
		}
		[System.ComponentModel.DataAnnotations.Required(ErrorMessage = "Name is required")]
		public string NewName { get; set; }


		[System.ComponentModel.DataAnnotations.Required(ErrorMessage = "Code is required")]
		public string NewCode { get; set; }

		public string NewNotes { get; set; }

		public string NewStart { get; set; }

		public string NewEnd { get; set; }

		/// <summary>
		/// Holds the ports as comma-separated text rather than a list.
		/// </summary>
		public string NewRange { get; set; }
		public bool NewAutoScan { get; set; }

		public bool NewLocalNet { get; set; }
		public bool NewAutoPorts { get; set; }


	}
