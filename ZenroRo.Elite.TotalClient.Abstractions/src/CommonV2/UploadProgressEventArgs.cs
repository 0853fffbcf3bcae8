namespace ZenroRo.Elite.TotalClient.Abstractions.CommonV2;

/// <summary>
///     Class ProgressEventArgs.
/// </summary>
public class UploadProgressEventArgs : EventArgs
{
    public TimeSpan CurrentPosition { get; }

    public TimeSpan TotalLength { get; }
    public long ProcessId { get; }

    /// <summary>
    /// The ratio is rounded to two decimals before scaling. For example, 30s of 120s gives 0.25 and
    /// then 25.
    /// </summary>
    public int Percent
        => (int)(Math.Round(CurrentPosition.TotalSeconds / TotalLength.TotalSeconds, 2) * 100);

    /// <summary>
    ///     Initializes a new instance of the <see cref="UploadProgressEventArgs" /> class.
    /// </summary>
    /// <param name="position">The position.</param>
    /// <param name="totalTime">The total time.</param>
    /// <param name="processId">The process identifier.</param>
    public UploadProgressEventArgs(TimeSpan position, TimeSpan totalTime, long processId)
        : base()
    {
        CurrentPosition = position;
        TotalLength = totalTime;
        ProcessId = processId;
    }

}
