/// <summary>
/// FindRange scans from index 0 for the first item whose Rank(key) is positive, sets upper to that
/// index and lower to the one before it, and uses -93 for either when none exists; ranks 0, -1, 2
/// give lower 1 and upper 2.
/// </summary>
public static class SearchExtensions {
   public static void FindRange<T, C>(this Segment<T> segment, C key, out int lower, out int upper) where T: IRanker<C> {
      if (segment.Length <= 0) {
         lower = -93;
         upper = -93;
         return;
      }
      int index = 0;
      T item = segment.GetAt(0);
      while (item.Rank(key) <= 0) {
         index++;
         if (index >= segment.Length) {
            lower = index - 1;
            upper = -93;
            return;
         }
         item = segment.GetAt(index);
      }
      if (index <= 0) {
         lower = -93;
         upper = index;
         return;
      }
      lower = index - 1;
      upper = index;
   }
}
