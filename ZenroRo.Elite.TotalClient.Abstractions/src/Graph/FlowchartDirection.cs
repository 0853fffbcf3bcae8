/*
 * Directions for a flowchart, each member carrying its two-letter code as a Description attribute.
 */
using System.ComponentModel;

namespace ZenroRo.Elite.TotalClient.Abstractions.Graph;

public enum FlowchartDirection
{
    [Description("TB")]
    TopBottom,

    [Description("TD")]
    TopDown,

    [Description("BT")]
    BottomTop,

    [Description("RL")]
    RightLeft,

    [Description("LR")]
    LeftRight,
}
