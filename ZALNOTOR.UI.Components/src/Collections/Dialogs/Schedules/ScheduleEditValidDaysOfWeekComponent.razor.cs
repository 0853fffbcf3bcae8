/*
 * Backs a Blazor component that edits a set of days of the week in place. Toggling one day adds it
 * to or removes it from the bound Items list. A tri-state "all" flag selects every day, clears
 * them all, or reports a partial selection. After each change the same list instance goes to
 * ItemsChanged, so the parent sees the mutation through its own reference as well as through the
 * callback. OnInitialized supplies an empty label and a placeholder field identifier when the
 * parent passes none.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;

namespace ZALNOTOR.UI.Components.Components.Collections.Dialogs.Schedules
{
    public partial class ScheduleEditValidDaysOfWeekComponent<TItems> : ComponentBase
    {
        [Parameter]
        public RenderFragment? LabelTemplate { get; set; } = default!;

        [Parameter]

        public required IList<DayOfWeek> Items { get; set; }

        [Parameter]
        public EventCallback<IList<DayOfWeek>> ItemsChanged { get; set; }

        [Parameter]
        public required FieldIdentifier? Field { get; set; }

        protected override void OnInitialized()
        {
            // Falls back to a fragment that renders an empty string when no label is given.
            LabelTemplate ??= new RenderFragment(builder => builder.AddContent(0, ""));

            object temp = new object();
            // Capturing the local gives FieldIdentifier.Create the member expression it needs,
            // which yields a non-null identifier tied to a throwaway object instead of a real
            // model field.
            Field ??= FieldIdentifier.Create(() => temp);

            base.OnInitialized();
        }

        /// <summary>
        /// Mutates the caller's list directly, then reports that same instance through
        /// OnItemsChanged.
        /// </summary>
        protected async Task OnResourceTypeVisibilityChangedAsync(DayOfWeek x, bool isVisible)
        {
            if (isVisible)
            {
                Items.Add(x);
            }
            else
            {
                Items.Remove(x);
            }
            await OnItemsChanged(new() { Value = Items });
        }

        /// <summary>
        /// Holds all seven DayOfWeek values from Sunday to Saturday, built once per component
        /// instance.
        /// </summary>
        private readonly ImmutableArray<DayOfWeek> _allResourceTypes = Enum.GetValues(typeof(DayOfWeek)).Cast<DayOfWeek>().ToImmutableArray();

        private bool AreSameSets(IList<DayOfWeek> list1, IList<DayOfWeek> list2)
        {
            // Set equality that ignores order. For example, [Mon, Tue] against [Tue, Mon] is true,
            // while [Mon, Mon] against [Mon, Tue] passes the count check but fails because Tue is
            // left over in the second Except.
            return list1.Count == list2.Count && !list1.Except(list2).Any() && !list2.Except(list1).Any();
        }

        /// <summary>
        /// true if all, false if none, null if some
        /// </summary>
        private bool? AreAllTypesVisible
        {
            get
            {
                // Matches only when Items covers every day with seven entries. A list that repeats
                // one day and misses another has the right count but fails the Except checks and
                // gives null.
                if (AreSameSets(Items, _allResourceTypes)) return true;
                if (Items.Count == 0) return false;
                return null;
            }
            set
            {
                // A null value changes nothing in Items but still raises ItemsChanged below.
                if (value == true)
                {
                    // Clears and refills the existing list object rather than assigning a new one,
                    // so a caller holding that reference sees the change.
                    Items.Clear();
                    foreach (var it in _allResourceTypes)
                    {
                        Items.Add(it);
                    }
                }
                else if (value == false)
                {
                    Items.Clear();
                }
                // Starts the callback without waiting on it because a property setter cannot be awaited.
                _ = OnItemsChanged(new() { Value = Items });
            }
        }

        private async Task OnItemsChanged(ChangeEventArgs e)
        {
            if (ItemsChanged.HasDelegate)
            {
                // The cast relies on e.Value having been set from Items, as both callers do.
                // Without a bound delegate, the change lives only in the mutated list.
                await ItemsChanged.InvokeAsync((IList<DayOfWeek>)e.Value);
            }
        }


        [Parameter]
        public global::Microsoft.FluentUI.AspNetCore.Components.Orientation Orientation { get; set; } = Microsoft.FluentUI.AspNetCore.Components.Orientation.Vertical;
    }
}
