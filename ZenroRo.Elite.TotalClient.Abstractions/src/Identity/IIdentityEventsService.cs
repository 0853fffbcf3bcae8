/*
 * Raises UsersChanged with a string array, plus the ISimpleRefreshEvent members.
 */
using ZenroRo.Core.Tools.AsyncEvent;

namespace ZenroRo.Elite.TotalClient.Abstractions.Identity;

public interface IIdentityEventsService : ISimpleRefreshEvent
{
    event AsyncEventHandler<string[]> UsersChanged;
}
