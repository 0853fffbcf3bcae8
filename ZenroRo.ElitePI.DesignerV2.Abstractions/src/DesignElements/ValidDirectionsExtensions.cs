/*
 * Maps a pair of up and down booleans onto the ValidDirections flag values.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public static class ValidDirectionsExtensions
{
    /// <summary>
    /// The combined case is checked first, so true,true gives Both. True,false gives Up, false,true
    /// gives Down, and false,false gives None. Since Both equals Up|Down, the result matches
    /// combining the flags.
    /// </summary>
    public static ValidDirections FromUpDown(bool Up, bool Down)
    {
        if (Up && Down)
        {
            return ValidDirections.Both;
        }
        else if (Up)
        {
            return ValidDirections.Up;
        }
        else if (Down)
        {
            return ValidDirections.Down;
        }
        else
        {
            return ValidDirections.None;
        }
    }
}
