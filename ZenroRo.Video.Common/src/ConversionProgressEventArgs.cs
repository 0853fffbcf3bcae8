/*
 * Carries the progress of one conversion (position reached, total length and FFmpeg process id)
 * and derives a whole-number percent from them.
 */
namespace ZenroRo.Video.Common;

using System;

public class ConversionProgressEventArgs : EventArgs
{
    public TimeSpan CurrentPosition { get; }

    public TimeSpan TotalLength { get; }

    public long ProcessId { get; }

    /// <summary>
    /// The ratio is rounded to two decimals before scaling, so 30 s of 120 s gives 0.25 and then
    /// 25.
    /// </summary>
    public int Percent => (int)(Math.Round(this.CurrentPosition.TotalSeconds / this.TotalLength.TotalSeconds, 2) * 100);

    public ConversionProgressEventArgs(TimeSpan position, TimeSpan totalTime, long processId)
    {
        this.CurrentPosition = position;
        this.TotalLength = totalTime;
        this.ProcessId = processId;
    }
}
