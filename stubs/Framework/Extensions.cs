// Stands in for outside code: the maker's framework library (BellaLin.Framework.Net5).
using System.Globalization;

namespace BellaLin.Framework.Net5.Extensions;

/// <summary>Small helpers on strings, numbers, booleans and collections.</summary>
public static class FrameworkExtensions
{
    public static bool IsNullOrEmpty(this string s) => string.IsNullOrEmpty(s);

    public static bool IsNullOrWhiteSpace(this string s) => string.IsNullOrWhiteSpace(s);

    /// <summary>Drops one leading occurrence of <paramref name="prefix"/> (ordinal), else returns s unchanged.</summary>
    public static string RemovePrefix(this string s, string prefix) =>
        s != null && !string.IsNullOrEmpty(prefix) && s.StartsWith(prefix, StringComparison.Ordinal) ? s[prefix.Length..] : s;

    /// <summary>Lower-cases the first character only.</summary>
    public static string Uncapitalize(this string s) =>
        string.IsNullOrEmpty(s) ? s : char.ToLowerInvariant(s[0]) + s[1..];

    /// <summary>Invariant parse of the trimmed text; 0 when null or not a number.</summary>
    public static int ToInteger(this string s) =>
        int.TryParse(s?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : 0;

    /// <summary>Same as <see cref="ToInteger"/>: 0 when the text is no number.</summary>
    public static int AsInteger(this string s) => s.ToInteger();

    public static string ToNonNullable(this string s) => s ?? string.Empty;

    public static bool ToBoolean(this bool? value, bool defaultValue) => value ?? defaultValue;

    public static int ToInt(this bool value) => value ? 1 : 0;

    public static int? ToInt(this bool? value) => value.HasValue ? value.Value.ToInt() : null;

    /// <summary>Null when the value equals <paramref name="nullValue"/>.</summary>
    public static int? ToNullable(this int value, int nullValue = 0) => value == nullValue ? null : value;

    /// <summary>Inclusive range test.</summary>
    public static bool Between(this int value, int min, int max) => value >= min && value <= max;

    public static string ToUpperCaseUndashedString(this Guid guid) => guid.ToString("N").ToUpperInvariant();

    /// <summary>The value for the key, or default when the dictionary or key is null or the key is missing.</summary>
    public static TValue SafeGet<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key) =>
        dictionary != null && key is not null && dictionary.TryGetValue(key, out var value) ? value : default;

    /// <summary>The smallest selected value, or 0 for an empty sequence.</summary>
    public static int MinOrDefault<T>(this IEnumerable<T> source, Func<T, int> selector) =>
        source.Select(selector).DefaultIfEmpty(0).Min();

    /// <summary>Skips null elements (deferred).</summary>
    public static IEnumerable<T> ThatAreNotNothing<T>(this IEnumerable<T> source) where T : class =>
        source.Where(item => item != null);
}
