/*
 * Exception carrying only a message, which it passes to the base Exception.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.Identity
{
    public class UserUpdateFailedException : Exception
    {
        public UserUpdateFailedException(string message) : base(message)
        {
        }
    }
}
