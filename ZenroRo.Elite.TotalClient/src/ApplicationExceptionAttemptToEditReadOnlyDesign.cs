/*
 * Raised when a read-only design is edited. The three constructors follow the usual Exception
 * pattern: a default message, a custom message, or a message with an inner exception.
 */
using System;

namespace ZenroRo.Elite.TotalClient
{
    public class ApplicationExceptionAttemptToEditReadOnlyDesign
        : Exception
    {
        public ApplicationExceptionAttemptToEditReadOnlyDesign()
            : base("An attempt to edit a read-only design was made")
        {
        }

        public ApplicationExceptionAttemptToEditReadOnlyDesign(string message)
            : base(message)
        {

        }

        public ApplicationExceptionAttemptToEditReadOnlyDesign(string message, Exception innerException)
            :base(message, innerException)
        {

        }
    }
}
