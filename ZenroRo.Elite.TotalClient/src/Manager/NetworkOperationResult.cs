/*
 * Generic result of a network operation, pairing a success flag and an optional error with a
 * value.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using ZenroRo.Core.Tools.AsyncEvent;
using ZenroRo.Core.Tools.Throttling;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;

namespace ZenroRo.Elite.TotalClient.Manager
{
    public record NetworkOperationResult<T>(bool Success, ErrorDTO? Error, T Value) ;
}
