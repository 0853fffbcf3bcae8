/*
 * Declares an interface that requires agent responses to expose a settable TimeSpan Duration.
 */
namespace ZenroRo.Elite.TotalClient {
    public interface IAgentReponse {
        TimeSpan Duration { get; set; }
    }
}
