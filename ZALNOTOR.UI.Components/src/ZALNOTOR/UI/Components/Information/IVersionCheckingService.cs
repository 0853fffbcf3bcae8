/*
 * Declares a version check that returns a result category along with a title, a user message and
 * debug text. One overload takes no arguments and the other checks a given Version. The response
 * is a record with an explicit constructor and Deconstruct, so it is built from four values and
 * can be split back into them.
 */
namespace ZALNOTOR.UI.Components.Information
{
    public interface IVersionCheckingService
    {
        public Task<VersionCheckingServiceResponse> CheckVersionAsync();
        public Task<VersionCheckingServiceResponse> CheckVersionAsync(Version version);

        public record VersionCheckingServiceResponse
        {
            public VersionCheckingServiceResponse(VersionCheckResult VersionCheckResult, string Title, string Message, string DebugMessage)
            {
                this.VersionCheckResult = VersionCheckResult;
                this.Title = Title;
                this.Message = Message;
                this.DebugMessage = DebugMessage;
            }

            public VersionCheckResult VersionCheckResult { get; init; }
            public string Title { get; init; }
            public string Message { get; init; }
            public string DebugMessage { get; init; }

            public void Deconstruct(out VersionCheckResult VersionCheckResult, out string Title, out string Message, out string DebugMessage)
            {
                VersionCheckResult = this.VersionCheckResult;
                Title = this.Title;
                Message = this.Message;
                DebugMessage = this.DebugMessage;
            }
        }

        /// <summary>
        /// Offline through Blacklisted take the values 0 to 5, so an unset result reads as Offline.
        /// </summary>
        public enum VersionCheckResult
        {
            Offline,
            Unknown,
            UpdateAvailable,
            UpdateRequired,
            Good,
            Blacklisted,
            // The results the checking service reports: check turned off, list server offline,
            // version not listed.
            NotEvaluated = Unknown,
            /// <summary>
            /// Ok is another name for Good, so the two compare equal and format alike.
            /// </summary>
            Ok = Good,
            /// <summary>
            /// Error1 takes 6, one past Blacklisted, the highest member, so it shares its value
            /// with no other member.
            /// </summary>
            Error1 = Blacklisted + 1
        }
    }
}
