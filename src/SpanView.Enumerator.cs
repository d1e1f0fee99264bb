/*
 * Enumerator that lets foreach walk a SpanView by index.
 */
using System.Runtime.CompilerServices;

public readonly ref partial struct SpanView<T>
{
	public ref struct Enumerator
	{
		private readonly SpanView<T> span;

		private int index;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal Enumerator(SpanView<T> span)
		{
			this.span = span;
			// Starting at -1 makes the first MoveNext land on element 0. Reading Current before
			// that fails the indexer's bounds check.
			index = -1;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool MoveNext()
		{
			int next = index + 1;
			if (next < span.GetLength())
			{
				index = next;
				return true;
			}
			return false;
		}

		public T Current
		{
			get
			{
				return span[index];
			}
		}
	}
}
