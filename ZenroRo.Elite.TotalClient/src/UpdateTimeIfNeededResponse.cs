/*
 * Positional record reporting whether an update was needed, with drift and duration.
 */
namespace ZenroRo.Elite.TotalClient;

public record UpdateTimeIfNeededResponse(bool NeededUpdate, TimeSpan TimeDrift, TimeSpan Duration);
