// Stand-in for Hangfire.Console (not served): what a job writes to its console, and its progress
// bars, go to Hangfire's log (which the ASP.NET Core host routes to its own logging).
using Hangfire.Console.Progress;
using Hangfire.Logging;
using Hangfire.Server;

namespace Hangfire.Console
{
    /// <summary>
    /// Colours of console text; kept for the callers, the log has none.
    /// </summary>
    public enum ConsoleTextColor
    {
        White,
        Gray,
        Red,
        Green,
        Yellow,
    }

    public static class ConsoleExtensions
    {
        private static ILog Logger(PerformContext? context) =>
            LogProvider.GetLogger(context?.BackgroundJob?.Job?.Type.FullName ?? "Hangfire.Console");

        private static string Prefix(PerformContext? context) =>
            context?.BackgroundJob?.Id is { } id ? $"[job {id}] " : string.Empty;

        public static void WriteLine(this PerformContext? context, string value) =>
            Logger(context).Info(Prefix(context) + value);

        public static IProgressBar WriteProgressBar(this PerformContext? context, int value = 0, ConsoleTextColor color = ConsoleTextColor.White)
        {
            var bar = new LoggedProgressBar(Logger(context), Prefix(context));
            bar.SetValue(value);
            return bar;
        }

        /// <summary>
        /// Moves the bar from 0 to 100 as the items are taken.
        /// </summary>
        public static IEnumerable<T> WithProgress<T>(this IEnumerable<T> source, IProgressBar progressBar, int count = -1)
        {
            var items = source as ICollection<T> ?? source.ToList();
            var total = count > 0 ? count : items.Count;
            var taken = 0;
            foreach (var item in items)
            {
                yield return item;
                taken++;
                progressBar.SetValue(total == 0 ? 100 : 100.0 * taken / total);
            }
        }
    }
}

namespace Hangfire.Console.Progress
{
    public interface IProgressBar
    {
        void SetValue(int value);

        void SetValue(double value);
    }

    /// <summary>
    /// Logs each change of whole percent.
    /// </summary>
    internal sealed class LoggedProgressBar(ILog logger, string prefix) : IProgressBar
    {
        private int last = -1;

        public void SetValue(int value) => SetValue((double)value);

        public void SetValue(double value)
        {
            var percent = (int)Math.Clamp(value, 0, 100);
            if (Interlocked.Exchange(ref last, percent) != percent)
            {
                logger.Info($"{prefix}progress {percent}%");
            }
        }
    }
}
