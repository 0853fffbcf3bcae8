/*
 * Carries how long an agent call took, as an IAgentReponse.
 */
using System;

namespace ZenroRo.Elite.TotalClient
{
    public class AgentReponse
        : IAgentReponse
    {
        public TimeSpan Duration { get; set; }
    }
}
