/*
 * Bundles a design, one of its controls, and a ShowScheduled flag.
 */
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.Collections.Slides;

public record ControlListSlidesModel(DesignDTOV2 Design, ControlDTOV2 Control, bool ShowScheduled);
