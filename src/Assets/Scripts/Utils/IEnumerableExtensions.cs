/*
 * Formats items, or key-value pairs as "key: value", into one string joined by commas or by
 * newlines.
 */
using System.Collections.Generic;
using System.Linq;

public static class IEnumerableExtensions
{
	public static string ToCommaSeparatedString<K, V>(this IEnumerable<KeyValuePair<K, V>> items)
	{
		return string.Join(", ", items.Select(x => x.Key.ToString() + ": " + x.Value.ToString()).ToArray());
	}

	public static string ToLineSeparatedString<K, V>(this IEnumerable<KeyValuePair<K, V>> items, int indent)
	{
		// The tabs go before the first item and after each newline. With indent 1 and items a and
		// b, the result is tab a, newline, tab b.
		return new string('\t', indent) + string.Join("\n" + new string('\t', indent), items.Select(x => x.Key.ToString() + ": " + x.Value.ToString()).ToArray());
	}


	public static string ToCommaSeparatedString<T>(this IEnumerable<T> items)
	{
		return string.Join(", ", items.Select(x => x.ToString()).ToArray());
	}

	public static string ToLineSeparatedString<T>(this IEnumerable<T> items, int indent = 0)
	{
		return new string('\t', indent) + string.Join("\n" + new string('\t', indent), items.Select(x => x.ToString()).ToArray());
	}
}
