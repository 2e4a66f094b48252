namespace System.Collections.Generic;

/// <summary>Callers name this class in full (System.Collections.Generic.DictionaryExtensions.GetValueOrNull).</summary>
public static class DictionaryExtensions
{
    /// <summary>The value under the key, or null (the default) when the key is missing.</summary>
    public static TValue GetValueOrNull<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) =>
        dictionary.TryGetValue(key, out var value) ? value : default;
}
