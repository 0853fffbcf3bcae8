/*
 * Supplies one shared disposable whose Dispose does nothing, for use wherever a scope object is
 * required but no scope is kept.
 */
namespace ZenroRo.Elite.TotalClient.Services;

internal sealed class NullScope : IDisposable
{
    #region Constructors

    private NullScope()
    {
    }
    #endregion Constructors

    #region Properties

    public static NullScope Instance { get; } = new NullScope();

    #endregion Properties

    #region Methods

    public void Dispose()
    {
    }

    #endregion Methods
}
