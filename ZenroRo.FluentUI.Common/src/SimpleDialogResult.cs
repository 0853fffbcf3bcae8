namespace ZenroRo.FluentUI.Common
{
    /// <summary>
    /// Carries dialog data together with a cancelled flag.
    /// </summary>
    public class SimpleDialogResult<T>
    {
        /// <summary>
        /// Instances come from Ok and Cancel, so Cancelled is fixed at creation.
        /// </summary>
        protected internal SimpleDialogResult(T data, bool cancelled)
        {
            Data = data;
            Cancelled = cancelled;
        }

        public T Data { get; set; }

        public bool Cancelled { get; }

        /// <summary>
        /// Creates a confirmation ok result instance.
        /// </summary>
        /// <param name="result">The result to associate with the instance, if any.</param>
        /// <returns>An ok result instance.</returns>
        public static SimpleDialogResult<T> Ok(T result)
            => new SimpleDialogResult<T>(result, false);

        /// <summary>
        /// Creates a confirmation cancellation instance.
        /// </summary>
        /// <param name="data">The dialog data to associate with the instance, if any.</param>
        /// <returns>A cancellation instance.</returns>
        public static SimpleDialogResult<T> Cancel(T? data = default) => new SimpleDialogResult<T>(data ?? default!, true);
    }
}
