/*
 * Builds, for the /dump page, a flat list of (design, control, message) triples covering every
 * scheduled and floor message on each floor message landing display control of each design
 * collection, keeping only messages that have media. Each parameter set rebuilds the list: it
 * fetches all collections, loads each one's design through the editor service, then queries both
 * message kinds for each matching control.
 */
using ZALNOTOR.UI.Components.Components.Controls.Svg;
using ZenroRo.Drawing.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using Microsoft.AspNetCore.Components.Routing;
using System.Threading.Tasks;

namespace ZALNOTOR.UI.Pages.Pages
{
    [Microsoft.AspNetCore.Components.Route("/dump")]
    public partial class DumpBrianComponent : Microsoft.AspNetCore.Components.ComponentBase
    {
        List<(DesignDTOV2, ControlDTOV2, MessageDTOV2)> Values { get; set; } = new();

        [Microsoft.AspNetCore.Components.Inject]
        IDesignCollectionServiceV2 DesignCollectionServiceV2 { get; set; }

        [Microsoft.AspNetCore.Components.Inject]
        IDesignCollectionEditorServiceV2 DesignCollectionEditorServiceV2 { get; set; }

        protected override async System.Threading.Tasks.Task OnParametersSetAsync()
        {
            // Clearing first stops repeated parameter sets from stacking a second copy of every
            // triple onto the previous result.
            this.Values.Clear();
            var collections = await DesignCollectionServiceV2.GetDesignCollectionsAsync();
            foreach (var item in collections)
            {
                var designEdit = await DesignCollectionEditorServiceV2.GetDesignAsync(item.DesignCollectionUUID);
                foreach (var control in designEdit.Controls)
                {
                    // Controls of any other type are skipped before the two message queries, so
                    // only matching controls cost service calls.
                    if (control.ControlType != ControlTypesV2.FloorMessageLandingDisplay)
                        continue;

                    var sms = await DesignCollectionEditorServiceV2.GetScheduledMessagesAsync(control);
                    var fls = await DesignCollectionEditorServiceV2.GetFloorMessagesAsync(control);
                    this.Values.AddRange(sms.Select(x => (designEdit, control, (MessageDTOV2)x)));
                    this.Values.AddRange(fls.Select(x => (designEdit, control, (MessageDTOV2)x)));
                    // The filter reassigns Values to a new list after each control's additions, so
                    // entries whose Media is null are dropped as they arrive and the final list
                    // holds only messages with media.
                    this.Values = this.Values.Where(x => x.Item3.Media is not null).ToList();
                }
            }

            await base.OnParametersSetAsync();
        }
    }
}
