using System.Runtime.CompilerServices;

namespace ZenroRo.Core.Tools.Collections;

/// <summary>
/// Defines a mechanism for acquiring distributed locks based on a unique key.
/// </summary>
/// <remarks>
/// Locks are scoped to the application and process, managing access to resources across multiple geographic regions.
/// </remarks>
public interface IKeyedSemaphore
{
    /// <summary>
    /// Acquires a lock for the specified key with the given timeout.
    /// </summary>
    /// <param name="key">The unique identifier for the resource being locked.</param>
    /// <param name="timeout">The maximum time to wait for the lock.</param>
    /// <param name="memberName">The name of the calling member method.</param>
    /// <param name="sourceFilePath">The file path of the source code making the lock request.</param>
    /// <param name="sourceLineNumber">The line number in the source file where the lock was requested.</param>
    /// <returns>An IDisposable that releases the lock when disposed.</returns>
    IDisposable Lock(
       string key,
       TimeSpan timeout,
       [CallerMemberName] string memberName = "",
       [CallerFilePath] string sourceFilePath = "",
       [CallerLineNumber] int sourceLineNumber = 0);

    /// <summary>
    /// Asynchronously acquires a lock for the specified key with the given timeout.
    /// </summary>
    /// <param name="key">The unique identifier for the resource being locked.</param>
    /// <param name="timeout">The maximum time to wait for the lock.</param>
    /// <param name="memberName">The name of the calling member method.</param>
    /// <param name="sourceFilePath">The file path of the source code making the lock request.</param>
    /// <param name="sourceLineNumber">The line number in the source file where the lock was requested.</param>
    /// <returns>A Task that represents the asynchronous operation. The result is an IDisposable that releases the lock when disposed.</returns>
    Task<IDisposable> LockAsync(
       string key,
       TimeSpan timeout,
       [CallerMemberName] string memberName = "",
       [CallerFilePath] string sourceFilePath = "",
       [CallerLineNumber] int sourceLineNumber = 0);


    /// <summary>
    /// Asynchronously acquires a lock for the specified key with the given timeout.
    /// </summary>
    /// <param name="key">The unique identifier for the resource being locked.</param>
    /// <param name="traceinfo">Information to output in the lock wait timeout exception</param>
    /// <param name="timeout">The maximum time to wait for the lock.</param>
    /// <param name="memberName">The name of the calling member method.</param>
    /// <param name="sourceFilePath">The file path of the source code making the lock request.</param>
    /// <param name="sourceLineNumber">The line number in the source file where the lock was requested.</param>
    /// <returns>A Task that represents the asynchronous operation. The result is an IDisposable that releases the lock when disposed.</returns>
    Task<IDisposable> LockAsync(
        string key,
        string traceinfo,
        TimeSpan timeout,
        [CallerMemberName] string memberName = "",
        [CallerFilePath] string sourceFilePath = "",
        [CallerLineNumber] int sourceLineNumber = 0);
}
