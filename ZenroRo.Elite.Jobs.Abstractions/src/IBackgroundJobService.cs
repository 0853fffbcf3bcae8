using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace ZenroRo.Elite.Jobs.Abstractions;

/// <summary>
/// Defines the contract for background job services that manage the lifecycle of background jobs.
/// Provides methods for starting and stopping background jobs using method call expressions.
/// </summary>
public interface IBackgroundJobService
{
    /// <summary>
    /// Starts a background job using the specified method call expression.
    /// </summary>
    /// <typeparam name="T">The type of the job target instance.</typeparam>
    /// <param name="methodCall">An expression representing the method call to execute in the background.</param>
    /// <param name="cancellationToken">The cancellation token to observe cancellation requests.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the job ID.</returns>
    Task<string> StartBackgroundJobAsync<T>([NotNull] Expression<Action<T>> methodCall, CancellationToken cancellationToken);

    /// <summary>
    /// Starts a background job using the specified method call expression.
    /// </summary>
    /// <param name="methodCall">An expression representing the method call to execute in the background.</param>
    /// <param name="cancellationToken">The cancellation token to observe cancellation requests.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the job ID.</returns>
    Task<string> StartBackgroundJobAsync([NotNull] Expression<Action> methodCall, CancellationToken cancellationToken);

    /// <summary>
    /// Stops a background job with the specified job ID.
    /// </summary>
    /// <param name="jobId">The unique identifier of the job to stop.</param>
    /// <param name="cancellationToken">The cancellation token to observe cancellation requests.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    Task StopBackgroundJobAsync(string jobId, CancellationToken cancellationToken);

    /// <summary>
    /// Unlike the other start methods, this one takes the scan job's UUID as a plain string rather
    /// than a method call expression, and carries no NotNull annotation. Implementations must
    /// supply this member exactly as spelled, including the parameter name ScanJobUUID, since
    /// callers may pass it as a named argument. Renaming either one breaks every implementer and
    /// such callers together.
    /// </summary>
    Task<string> StartScanJobBackgoundJobAsync(string ScanJobUUID, CancellationToken cancellationToken);

}
