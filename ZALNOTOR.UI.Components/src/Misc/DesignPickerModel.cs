/*
 * Dialog input and result: a design collection UUID plus a filter over its sub-collections.
 */
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.Misc
{
    public record DesignPickerModel(string DesignCollectionUUID, Func<DesignCollectionDTOV2,bool> filter);
}
