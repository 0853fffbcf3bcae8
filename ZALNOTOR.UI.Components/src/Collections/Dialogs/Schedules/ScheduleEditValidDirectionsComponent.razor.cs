/*
 * Backs a Blazor component that picks one ValidDirections value from four fixed options: Both, Up,
 * Down and None. A choice first updates the local Value, then notifies the parent through
 * ValueChanged when it is bound. OnInitialized fills in an empty label and a placeholder field
 * identifier when none is passed.
 */
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.FluentUI.AspNetCore.Components;
using System;
using System.Threading.Tasks;

namespace ZALNOTOR.UI.Components.Components.Collections.Dialogs.Schedules
{
    public partial class ScheduleEditValidDirectionsComponent : ComponentBase
    {
        [Parameter]
        public virtual string? Style { get; set; }

        [Parameter]
        public RenderFragment? LabelTemplate { get; set; }

        [Parameter]
        public required ValidDirections Value { get; set; }

        [Parameter]
        public EventCallback<ValidDirections> ValueChanged { get; set; }

        [Parameter]
        public required FieldIdentifier? Field { get; set; }

        private async Task OnValueChanged(Option<ValidDirections> e)
        {
            // Setting Value before the callback keeps the new choice on the component even when no
            // parent handles ValueChanged.
            Value = e.Value;
            if (ValueChanged.HasDelegate)
            {
                await ValueChanged.InvokeAsync(e.Value);
            }
        }

        /// <summary>
        /// Fixed per-instance list pairing each ValidDirections value with its text.
        /// </summary>
        Option<ValidDirections>[] options = new Option<ValidDirections>[]
        {
            new Option<ValidDirections>()
            {
                Value = ValidDirections.Both,
                Text = "Both"
            },
            new Option<ValidDirections>()
            {
                Value = ValidDirections.Up,
                Text = "Up"
            },
            new Option<ValidDirections>()
            {
                Value = ValidDirections.Down,
                Text = "Down"
            },
            new Option<ValidDirections>()
            {
                Value = ValidDirections.None,
                Text = "None"
            }
        };

        protected override void OnInitialized()
        {
            LabelTemplate ??= new RenderFragment(builder => builder.AddContent(0, ""));

            object temp = new object();
            // Capturing the local gives FieldIdentifier.Create a member expression, so Field is
            // never left null.
            Field ??= FieldIdentifier.Create(() => temp);

            base.OnInitialized();
        }
    }
}
