/*
 * Adapts the Blazored.LocalStorage service to the ILocalStorageServiceV2 abstraction by forwarding
 * calls unchanged. Each method shown passes its arguments, including the cancellation token,
 * straight to the wrapped service and returns that service's ValueTask without awaiting it, so
 * results, serialization and exceptions all come from the Blazored service. No state is kept
 * beyond the injected service.
 */
using Blazored.LocalStorage;



    using ZenroRo.FluentUI.Common.LocalStorage.Abstractions;

namespace ZenroRo.FluentUI.Common.Concrete;

public class LocalStorageServerProvider : ILocalStorageServiceV2
{
    /// <summary>
    /// Set once by the constructor and never reassigned, so every call goes to the same underlying
    /// service.
    /// </summary>
    private readonly ILocalStorageService localStorageService;

    public LocalStorageServerProvider(ILocalStorageService localStorageService)

    {
        this.localStorageService = localStorageService;
    }

    public ValueTask<bool> ContainKeyAsync(string key, CancellationToken cancellationToken = default)
    {
        return localStorageService.ContainKeyAsync(key, cancellationToken);
    }

    public ValueTask<string> GetItemAsStringAsync(string key, CancellationToken cancellationToken = default)
    {
        return localStorageService.GetItemAsStringAsync(key, cancellationToken);
    }

    /// <summary>
    /// Conversion of the stored value to T happens inside the wrapped service; no type check is
    /// made here.
    /// </summary>
    public ValueTask<T> GetItemAsync<T>(string key, CancellationToken cancellationToken = default)
    {
        return localStorageService.GetItemAsync<T>(key, cancellationToken);
    }

    public ValueTask<IEnumerable<string>> KeysAsync(CancellationToken cancellationToken = default)
    {
        return localStorageService.KeysAsync(cancellationToken);
    }

    public ValueTask<int> LengthAsync(CancellationToken cancellationToken = default)
    {
        return localStorageService.LengthAsync(cancellationToken);
    }

    public ValueTask RemoveItemAsync(string key, CancellationToken cancellationToken = default)
    {
        return localStorageService.RemoveItemAsync(key, cancellationToken);
    }

    /// <summary>
    /// The key sequence is passed on as given, so any enumeration happens inside the wrapped
    /// service.
    /// </summary>
    public ValueTask RemoveItemsAsync(IEnumerable<string> keys, CancellationToken cancellationToken = default)
    {
        return localStorageService.RemoveItemsAsync(keys, cancellationToken);
    }

    public ValueTask SetItemAsStringAsync(string key, string data, CancellationToken cancellationToken = default)
    {
        return localStorageService.SetItemAsStringAsync(key, data, cancellationToken);
    }

    public ValueTask SetItemAsync<T>(string key, T data, CancellationToken cancellationToken = default)
    {
        return localStorageService.SetItemAsync<T>(key, data, cancellationToken);
    }
}
