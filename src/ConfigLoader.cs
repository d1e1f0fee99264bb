/*
 * Turns a text of key and value lines into named rectangles and dispatches pointer events against
 * them. Load takes the name from the first line's value, skips the second line, and adds each
 * later line's key to keys and its parsed rectangle to conditions. Attach hands the name to the
 * host and installs RunActionAt and UpdateCursor as its click and pointer-move handlers, so Load
 * has to run before Attach for the host to receive a name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

public sealed class ConfigLoader {
   /// <summary>
   /// Matched to conditions by index and filled by outside code; a click inside rectangle i runs
   /// actions[i].
   /// </summary>
   public IList<Func<Task>> actions = new List<Func<Task>>();
   public IList<DoubleRect> conditions = new List<DoubleRect>();
   public IList<string> keys = new List<string>();
   private SourceBase source;
   private string name;
   public IRunnable ResumeTarget;

   public SourceBase GetHost() {
      return source;
   }

   /// <summary>
   /// Registers this config's name with the host and routes its click and pointer-move callbacks to
   /// hit-testing here.
   /// </summary>
   public void Attach(SourceBase host) {
      source = host;
      source.Names(new string[] { GetName() });
      source.ClickHandler = RunActionAt;
      source.PointerMoved = UpdateCursor;
   }

   public string GetName() {
      return name;
   }

   private void SetName(string value) {
      name = value;
   }

   private static List<KeyValuePair<string, string>> ParsePairs(string text) {
      List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
      StringReader reader = new StringReader(text);
      try {
         string line = reader.ReadLine();
         while (line != null) {
            string[] parts = line.Split(new string[1] {
               StringResolver.ResolveString(-852701387)
            }, StringSplitOptions.None);
            // A line without the separator yields one part and parts[1] throws
            // IndexOutOfRangeException; text after a second separator is dropped.
            list.Add(new KeyValuePair<string, string>(parts[0], parts[1]));
            line = reader.ReadLine();
         }
      } finally {
         reader.Dispose();
      }
      return list;
   }

   public void Load(string text) {
      IEnumerator<KeyValuePair<string, string>> enumerator = ParsePairs(text).GetEnumerator();
      // The result of MoveNext is not checked; on empty text Current is the default pair and the
      // name becomes null.
      enumerator.MoveNext();
      KeyValuePair<string, string> current = enumerator.Current;
      SetName(current.Value);
      // The second line is read and discarded.
      enumerator.MoveNext();
      while (enumerator.MoveNext()) {
         current = enumerator.Current;
         keys.Add(current.Key);
         // Parsed with the invariant culture so numbers read the same whatever the machine's
         // locale.
         conditions.Add(DoubleRect.Parse(current.Value, CultureInfo.InvariantCulture));
      }
   }

   private Task RunActionAt(Vector2 point) {
      // Rectangles are tested in load order and the first that contains the point wins, so where
      // regions overlap only the earlier action runs.
      for (int index = 0; index < conditions.Count; index++) {
         if (conditions[index].Contains(point)) {
            return actions[index]();
         }
      }
      return TaskExtensions.CompletedTrue;
   }

   /// <summary>
   /// Shows the hand cursor when any rectangle contains the host's picture pointer, and the arrow otherwise.
   /// </summary>
   private void UpdateCursor() {
      foreach (DoubleRect item in conditions) {
         if (item.Contains(source.PicturePointer)) {
            DocumentSession.Current.ApplyPreset(DocumentSession.CursorKind.Hand);
            return;
         }
      }
      DocumentSession.Current.ApplyPreset(DocumentSession.CursorKind.Arrow);
   }
}
