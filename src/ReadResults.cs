/*
 * Try helpers that hand a SequenceSlice's range, array segment, text or single value back to
 * callers, mostly by forwarding to the slice.
 */
using System;

internal static class ReadResults
{
	public static bool TryGetRange<T>(SequenceSlice<T> slice, out CacheNode<T> startNode, out int startIndex, out CacheNode<T> endNode, out int endIndex)
	{
		return slice.TryGetRange(out startNode, out startIndex, out endNode, out endIndex);
	}

	public static bool TryGetArraySegment<T>(SequenceSlice<T> slice, out ArraySegment<T> segment)
	{
		return slice.TryGetArraySegment(out segment);
	}

	public static bool TryGetSingle<T>(SequenceSlice<T> slice, out CacheValue<T> value)
	{
		// A slice with more than one segment gives default and false; otherwise the value from
		// First() is returned.
		if (!slice.IsSingleSegment())
		{
			value = default(CacheValue<T>);
			return false;
		}
		value = slice.First();
		return true;
	}

	internal static bool TryGetText(SequenceSlice<char> slice, out string text, out int start, out int length)
	{
		return slice.TryGetText(out text, out start, out length);
	}
}
