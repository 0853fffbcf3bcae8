/*
 * Declares a response that carries one settable TimeSpan duration.
 */
using System;

namespace ZenroRo.Elite.TotalClient
{
    public interface IDisplayPingMessageResponse
    {
        TimeSpan Duraction { get; set; }
    }

}
