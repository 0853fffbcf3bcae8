using System;

namespace ZenroRo.Elite.TotalClient.Abstractions.DeviceV2
{
    /// <summary>
    /// Special exception used to throw user friendly messages to the client for now. Must only be thrown to the i/o gateway level.
    /// </summary>
    public class WithSpecialContextLogException: Exception
    {
        /// <summary>
        /// The inner exception comes first here, which is the reverse of the base constructor
        /// order, so callers must not swap them.
        /// </summary>
        public WithSpecialContextLogException(Exception innerException, string message) : base(message, innerException)
        {
        }
    }
}
