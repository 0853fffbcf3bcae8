namespace ZenroRo.Elite.TotalClient.Abstractions.CommonV2;

public record ResolutionDTOV2
{
    /// <summary>
    ///     Gets the width.
    /// </summary>
    /// <value>
    ///     The width.
    /// </value>
    public required int Width { get; init; }

    /// <summary>
    ///     Gets the height.
    /// </summary>
    /// <value>
    ///     The height.
    /// </value>
    public required int Height { get; init; }

    /// <summary>
    ///     Gets the aspect ratio.
    /// </summary>
    /// <value>
    ///     The aspect ratio.
    /// </value>
    public string AspectRatio { get; init; }

    /// <summary>
    ///     Gets the orientation.
    /// </summary>
    /// <value>
    ///     The orientation.
    /// </value>
    public required Orientations Orientation { get; init; }
}

public static class ResolutionFactory
{
    public static ResolutionDTOV2 Create(int width, int height)
    {
        // Equal sides give Square, a width below the height gives Portait, and anything else gives
        // Landscape.
        Orientations orientation = width < height
            ? Orientations.Portait
            : width == height
                ? Orientations.Square
                : Orientations.Landscape;

        // if the height is 0 then the aspect ratio cannot be calculated
        if (height == 0)
        {
            return new ResolutionDTOV2
            {
                Width = width,
                Height = height,
                AspectRatio = "n/a",
                Orientation = orientation
            };
        }

        string aspectRatio = GetAspectRatioString(width, height);

        return new ResolutionDTOV2
        {
            Width = width,
            Height = height,
            AspectRatio = aspectRatio,
            Orientation = orientation
        };
    }

    private static string GetAspectRatioString(int width, int height)
    {
        // Both sides are divided by their greatest common divisor. For example, 1920x1080 has a
        // divisor of 120 and gives "16:9".
        int gcd = GCD(width, height);
        int simplifiedWidth = width / gcd;
        int simplifiedHeight = height / gcd;
        return $"{simplifiedWidth}:{simplifiedHeight}";
    }

    private static int GCD(int a, int b)
    {
        // Euclid's algorithm. With a width of 0 it returns the height, so 0x1080 gives "0:1".
        while (b != 0)
        {
            int temp = b;
            b = a % b;
            a = temp;
        }
        return a;
    }
}
