namespace ZenroRo.FluentUI.Common.LocalStorage.Abstractions;

/// <summary>
/// Interface defining base methods for interacting with local
/// storage in the browser.
/// </summary>
public interface ILocalStorageServiceV2
{
    /// <summary>
    /// Gets an item from the browser's local storage.
    /// </summary>
    /// <typeparam name="T">The type to return.</typeparam>
    /// <param name="key">The key the item is stored in local storage with.</param>
    /// <returns>The item requested by key if it exists.</returns>
    ValueTask<T?> GetItemAsync<T>(string key, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets an item as a string from the browser's local storage.
    /// </summary>
    /// <param name="key">The key the item is stored in local storage with.</param>
    /// <returns>The item, as a string, requested by key if it exists.</returns>
    ValueTask<string?> GetItemAsStringAsync(string key, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets an IEnumerable of keys from the browser's local storage.
    /// </summary>
    /// <returns>An IEnumerable of keys present in local storage.</returns>
    ValueTask<IEnumerable<string>?> KeysAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Determines whether a specific key exists in the browser's local storage.
    /// </summary>
    /// <param name="key">The key to check in local storage.</param>
    /// <returns>True if the key is present in local storage.</returns>
    ValueTask<bool> ContainKeyAsync(string key, CancellationToken cancellationToken = default);
    /// <summary>
    /// Gets the number of items in the browser's local storage.
    /// </summary>
    /// <returns>The number of items currently in local storage.</returns>
    ValueTask<int> LengthAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Removes the item requested by key from local storage.
    /// </summary>
    /// <param name="key">The key to remove from local storage.</param>
    ValueTask RemoveItemAsync(string key, CancellationToken cancellationToken = default);
    /// <summary>
    /// Removes the items requested by keys from local storage.
    /// </summary>
    /// <param name="keys">The keys to remove from local storage.</param>
    ValueTask RemoveItemsAsync(IEnumerable<string> keys, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets an item in local storage with the specified value.
    /// </summary>
    /// <param name="key">The key identifying where the data will be stored in local storage.</param>
    /// <param name="data">Some data to store in local storage.</param>
    /// <returns>A task representing the completion of the Set Item operation in local storage.</returns>
    ValueTask SetItemAsync<T>(string key, T data, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets an item as a string in local storage with the specified value.
    /// </summary>
    /// <param name="key">The key identifying where the data will be stored in local storage.</param>
    /// <param name="data">Some string data to store in local storage.</param>
    /// <returns>A task representing the completion of the Set Item operation in local storage.</returns>
    ValueTask SetItemAsStringAsync(string key, string? data, CancellationToken cancellationToken = default);

}
