using System.Collections.Concurrent;
using System.Text.Json;
using Blazored.LocalStorage;

namespace BELVIRIA.Tests.Harness;

/// <summary>
/// The browser's localStorage for component tests: strings kept in a dictionary, objects as JSON.
/// </summary>
public class MemoryLocalStorage : ILocalStorageService
{
    /// <summary>
    /// Public so tests can seed and read stored values directly. Each value is the exact text a Set
    /// method wrote, so SetItemAsync keeps JSON while SetItemAsStringAsync keeps the raw string.
    /// </summary>
    public readonly ConcurrentDictionary<string, string> Items = new();

    public event EventHandler<ChangingEventArgs>? Changing;
    public event EventHandler<ChangedEventArgs>? Changed;

    public ValueTask ClearAsync(CancellationToken cancellationToken = default) { Items.Clear(); return default; }
    /// <summary>
    /// A missing key gives default(T). A stored value is parsed as JSON, so text put with
    /// SetItemAsStringAsync must be valid JSON for T.
    /// </summary>
    public ValueTask<T?> GetItemAsync<T>(string key, CancellationToken cancellationToken = default) =>
        new(Items.TryGetValue(key, out var v) ? JsonSerializer.Deserialize<T>(v) : default);
    public ValueTask<string?> GetItemAsStringAsync(string key, CancellationToken cancellationToken = default) =>
        new(Items.GetValueOrDefault(key));
    /// <summary>
    /// Key order is whatever the dictionary enumerates, which is not insertion order. An index past
    /// the end gives null.
    /// </summary>
    public ValueTask<string?> KeyAsync(int index, CancellationToken cancellationToken = default) => new(Items.Keys.ElementAtOrDefault(index));
    public ValueTask<IEnumerable<string>> KeysAsync(CancellationToken cancellationToken = default) => new(Items.Keys.ToList());
    public ValueTask<bool> ContainKeyAsync(string key, CancellationToken cancellationToken = default) => new(Items.ContainsKey(key));
    public ValueTask<int> LengthAsync(CancellationToken cancellationToken = default) => new(Items.Count);
    /// <summary>
    /// Removing a key that is absent does nothing.
    /// </summary>
    public ValueTask RemoveItemAsync(string key, CancellationToken cancellationToken = default) { Items.TryRemove(key, out _); return default; }
    public ValueTask RemoveItemsAsync(IEnumerable<string> keys, CancellationToken cancellationToken = default)
    {
        foreach (var key in keys) Items.TryRemove(key, out _);
        return default;
    }
    public ValueTask SetItemAsync<T>(string key, T data, CancellationToken cancellationToken = default)
    {
        // Serialized so GetItemAsync reads the same shape back. For example, true is stored as
        // "true".
        Items[key] = JsonSerializer.Serialize(data);
        return default;
    }
    public ValueTask SetItemAsStringAsync(string key, string data, CancellationToken cancellationToken = default)
    {
        Items[key] = data;
        return default;
    }
}
