/*
 * Extension methods for path strings and plain text. The file-system helpers wrap System.IO calls
 * so that callers see a single failure type: an IOException passes through unchanged, and any
 * other exception becomes the inner exception of a new IOException with an empty message. The
 * async variants first await TaskRunner.QueueYield and check the token, then run the operation.
 * DeletePath and ClearDirectory call each other to remove a whole tree, and ProcessTreeAsync walks
 * a tree depth first. The text helpers split, count, chunk and rename strings, and none of them
 * keeps shared state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

public static partial class FileSystemStringExtensions {
  [DllImport("kernel32.dll", EntryPoint="GetShortPathNameW", CharSet=CharSet.Unicode, SetLastError=true)]
  private static extern uint GetShortPathName(string longPath, StringBuilder shortPath, uint bufferLength);
  
  /// <summary>
  /// Any failure that is not already an E surfaces as a fresh E, through ReadAllBytes.
  /// </summary>
  public static Segment<byte> ReadSegment<E>(this string path) where E : Exception, new() => Segment<byte>.FromArray(FileSystemStringExtensions.ReadAllBytes<E>(path));
  
  /// <summary>
  /// DeletePath recurses back into this method for each subfolder, so the whole tree is emptied
  /// bottom-up. A path that cannot be listed throws IOException from GetFilePaths.
  /// </summary>
  public static void ClearDirectory(this string path) {
    foreach (string file in FileSystemStringExtensions.GetFilePaths(path))
      FileSystemStringExtensions.DeletePath(file);
    foreach (string dir in FileSystemStringExtensions.GetDirectoryPaths(path))
      FileSystemStringExtensions.DeletePath(dir);
  }
  
  public static string AppBaseDirectory() => AppDomain.CurrentDomain.BaseDirectory;
  
  /// <summary>
  /// The first native call passes a null buffer to obtain the needed length. A path that does not
  /// exist yields 0, which leaves the builder empty, so the method throws IOException.
  /// </summary>
  public static async Task<string> GetShortPathAsync(this string path) {
    await TaskRunner.QueueYield;
    uint length = FileSystemStringExtensions.GetShortPathName(path, null, 0U);
    StringBuilder builder = new StringBuilder((int) length);
    FileSystemStringExtensions.GetShortPathName(path, builder, length);
    if (builder.Length <= 0)
      throw new IOException();
    return builder.ToString();
  }
  
  public static void MoveDirectory(this string source, string destination) {
    try {
      Directory.Move(source, destination);
    }
    catch (IOException) {
      throw;
    }
    catch (Exception ex) {
      // Wrapping non-IO exceptions, such as UnauthorizedAccessException or ArgumentException, lets
      // callers catch only IOException. The same pattern repeats in the helpers below.
      throw new IOException(string.Empty, ex);
    }
  }
  
  public static void SetAttributes(this string path, FileAttributes attributes) {
    try {
      File.SetAttributes(path, attributes);
    }
    catch (IOException) {
      throw;
    }
    catch (Exception ex) {
      throw new IOException(string.Empty, ex);
    }
  }
  
  public static Task SetAttributesAsync(this string path, FileAttributes attributes, CancellationToken token) {
    Func<Task> setAttributes = async () => {
      await TaskRunner.QueueYield;
      // The token is checked only once, before the work starts. A default token is handed to
      // WithTimeout2, so cancelling cannot interrupt a call that is already running.
      token.ThrowIfCancellationRequested();
      try {
        File.SetAttributes(path, attributes);
      }
      catch (IOException) {
        throw;
      }
      catch (Exception ex) {
        throw new IOException(string.Empty, ex);
      }
    };
    return TaskExtensions.WithTimeout2<IOException>(setAttributes(), 9300, default(CancellationToken));
  }
  
  /// <summary>
  /// Attributes are reset to Normal first so that read-only entries can be removed. Any failure to
  /// clear or delete the path as a directory is swallowed, for example when the path is a file, and
  /// control falls through to File.Delete.
  /// </summary>
  public static void DeletePath(this string path) {
    if (!path.PathExists())
      return;
    path.SetAttributes(FileAttributes.Normal);
    try {
      path.ClearDirectory();
      Directory.Delete(path);
    }
    catch (Exception) {
    }
    try {
      File.Delete(path);
    }
    catch (IOException) {
      throw;
    }
    catch (Exception ex) {
      throw new IOException(string.Empty, ex);
    }
  }
  
  /// <summary>
  /// Returns full paths as Directory.GetFiles gives them. ProcessTreeAsync uses these paths as keys
  /// in its results.
  /// </summary>
  public static string[] GetFilePaths(this string path) {
    string[] files;
    try {
      files = Directory.GetFiles(path);
    }
    catch (IOException) {
      throw;
    }
    catch (Exception ex) {
      throw new IOException(string.Empty, ex);
    }
    return files;
  }
  
  public static string[] GetDirectoryPaths(this string path) {
    string[] directories;
    try {
      directories = Directory.GetDirectories(path);
    }
    catch (IOException) {
      throw;
    }
    catch (Exception ex) {
      throw new IOException(string.Empty, ex);
    }
    return directories;
  }
  
  /// <summary>
  /// Works like SetAttributesAsync: a single token check after the yield, then the timeout wrapper
  /// with a default token.
  /// </summary>
  public static Task CreateDirectoryAsync(this string path, CancellationToken token) {
    Func<Task> createDirectory = async () => {
      await TaskRunner.QueueYield;
      token.ThrowIfCancellationRequested();
      try {
        Directory.CreateDirectory(path);
      }
      catch (IOException) {
        throw;
      }
      catch (Exception ex) {
        throw new IOException(string.Empty, ex);
      }
    };
    return TaskExtensions.WithTimeout2<IOException>(createDirectory(), 9300, default(CancellationToken));
  }
  
  /// <summary>
  /// The parent folder is created first. FileMode.Create truncates an existing file. A path with no
  /// parent makes GetParentDirectory return null, and the resulting ArgumentNullException is
  /// surfaced as IOException.
  /// </summary>
  public static StreamWrapper<IOException> CreateFileStream(this string path) {
    StreamWrapper<IOException> stream;
    try {
      Directory.CreateDirectory(path.GetParentDirectory());
      stream = new StreamWrapper<IOException>(new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read, 95232));
    }
    catch (IOException) {
      throw;
    }
    catch (Exception ex) {
      throw new IOException(string.Empty, ex);
    }
    return stream;
  }
  
  public static void CreateEmptyFile(this string path) {
    try {
      Directory.CreateDirectory(path.GetParentDirectory());
      // A one-byte buffer is enough because nothing is written. Disposing the stream right away
      // leaves a zero-length file.
      FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read, 1);
      fileStream.Dispose();
    }
    catch (IOException) {
      throw;
    }
    catch (Exception ex) {
      throw new IOException(string.Empty, ex);
    }
  }
  
  public static bool PathExists(this string path) {
    try {
      return Directory.Exists(path) || File.Exists(path);
    }
    catch (IOException) {
      throw;
    }
    catch (Exception ex) {
      throw new IOException(string.Empty, ex);
    }
  }
  
  /// <summary>
  /// Adapts a synchronous action by returning the completed true task. With no filter or selector,
  /// every file is processed and results receives default(T) for each path.
  /// </summary>
  public static Task ProcessFilesAsync<T>(this string path, Action<FileInfo, object> action, object state, SortedDictionary<string, T> results, CancellationToken token) => FileSystemStringExtensions.ProcessTreeAsync<T>(path, (file, fileState) => {
    action(file, fileState);
    return TaskExtensions.CompletedTrue;
  }, state, null, null, null, results, token);
  
  /// <summary>
  /// Walks the tree under path after a yield through the queue: each folder goes to folderAction,
  /// each file that filter accepts to fileAction, and results maps the file's path to selector's
  /// value (default without one). A folder that cannot be listed fails with IOException.
  /// </summary>
  public static async Task ProcessTreeAsync<T>(this string path, Func<FileInfo, object, Task> fileAction, object state, Func<DirectoryInfo, object, Task> folderAction, Func<FileInfo, bool> filter, Func<FileInfo, T> selector, SortedDictionary<string, T> results, CancellationToken token) {
    await TaskRunner.QueueYield;
    token.ThrowIfCancellationRequested();
    if (folderAction != null)
      await folderAction(new DirectoryInfo(path), state);
    // Files of a folder are handled before its subfolders, and folderAction runs before either, so
    // the walk is pre-order. The same results dictionary is shared across the recursive calls.
    foreach (string file in path.GetFilePaths()) {
      token.ThrowIfCancellationRequested();
      FileInfo info = new FileInfo(file);
      if (filter != null && !filter(info))
        continue;
      await fileAction(info, state);
      if (results != null)
        results[file] = selector != null ? selector(info) : default(T);
    }
    foreach (string dir in path.GetDirectoryPaths())
      await dir.ProcessTreeAsync(fileAction, state, folderAction, filter, selector, results, token);
  }
  
  /// <summary>
  /// The replacement E is built with its parameterless constructor, so it does not carry the
  /// original exception.
  /// </summary>
  public static byte[] ReadAllBytes<E>(this string path) where E : Exception, new() {
    try {
      return File.ReadAllBytes(path);
    }
    catch (E) {
      throw;
    }
    catch (Exception) {
      throw new E();
    }
  }
  
  public static string WithBaseName(this string path, string prefix) => Path.Combine(path.GetParentDirectory(), prefix + path.GetFileName());
  
  public static string AppendToBaseName(this string path, string suffix) {
    string baseName = path.RemoveExtension() + suffix;
    string ext = path.GetExtension();
    // Example: "x.txt" with "_1" gives "x_1", then the resolved separator string, then "txt". A
    // path without a dot just gets the suffix appended.
    return ext.Length > 0 ? baseName + StringResolver.ResolveString(-852704907) + ext : baseName;
  }
  
  public static string GetExtension(this string path) {
    // The search runs over the whole path, so a dot in a folder name counts. For "a.b/c" the
    // result is "b/c".
    int num = path.LastIndexOf('.');
    return num >= 0 ? path.Substring(num + 1) : string.Empty;
  }
  
  public static string RemoveExtension(this string path) {
    int num = path.LastIndexOf('.');
    return num >= 0 ? path.Substring(0, num) : path;
  }
  
  public static string GetFileName(this string path) => Path.GetFileName(path);
  
  public static string GetParentDirectory(this string path) => Path.GetDirectoryName(path);
  
  public static string ReplaceExtension(this string path, string extension) => path.RemoveExtension() + StringResolver.ResolveString(-852704907) + extension;
  
  public static string CombinePath(this string path, string child) => Path.Combine(path, child);
  
  /// <summary>
  /// Returns alternating whitespace and word groups, always starting with a whitespace group. That
  /// group is empty when the text starts with a word. Each whitespace run becomes the same number
  /// of plain spaces, so "\t" becomes " ".
  /// </summary>
  public static List<string> SplitWhitespaceGroups(this string text) {
    List<string> groups = new List<string>();
    StringBuilder stringBuilder = new StringBuilder();
    int index = 0;
    // Trace "ab  c": ["", "ab", "  ", "c"]. Trailing whitespace ends the list with its space
    // group, and empty text gives an empty list.
    while (index < text.Length) {
      if (char.IsWhiteSpace(text, index)) {
        stringBuilder.Clear();
        do {
          stringBuilder.Append(' ');
          ++index;
        }
        while (index < text.Length && char.IsWhiteSpace(text, index));
        groups.Add(stringBuilder.ToString());
      }
      else
        groups.Add(string.Empty);
      if (index >= text.Length)
        break;
      stringBuilder.Clear();
      do {
        stringBuilder.Append(text[index]);
        ++index;
      }
      while (index < text.Length && !char.IsWhiteSpace(text, index));
      groups.Add(stringBuilder.ToString());
    }
    return groups;
  }
  
  /// <summary>
  /// Same result as Substring(count). A count greater than the length throws
  /// ArgumentOutOfRangeException.
  /// </summary>
  public static string SkipChars(this string text, int count) => text.Substring(count, text.Length - count);
  
  /// <summary>
  /// The pattern is a regular expression, not a literal, so "a.b" also matches "axb".
  /// </summary>
  public static uint CountMatches(this string text, string pattern) => (uint) Regex.Matches(text, pattern).Count;
  
  public static uint CountChar(this string text, char value) {
    uint num = 0;
    foreach (char ch in text) {
      if (ch == value)
        ++num;
    }
    return num;
  }
  
  /// <summary>
  /// Example: "a/b/c" split at '/' gives head "a/b" and tail "c". Without the separator, head is
  /// the whole text and tail is empty.
  /// </summary>
  public static void SplitAtLast(this string text, char separator, out string head, out string tail) {
    int num = text.LastIndexOf(separator);
    if (num < 0) {
      head = text;
      tail = string.Empty;
    }
    else {
      head = text.Substring(0, num);
      tail = text.Substring(num + 1);
    }
  }
  
  public static string JoinWith(IEnumerable<string> values, string separator) {
    IEnumerator<string> enumerator = values.GetEnumerator();
    if (!enumerator.MoveNext())
      return string.Empty;
    StringBuilder stringBuilder = new StringBuilder(enumerator.Current);
    // The separator goes only between items. One item returns unchanged, and an empty sequence
    // gives "".
    for (; enumerator.MoveNext(); stringBuilder.Append(separator + enumerator.Current)) {
    }
    return stringBuilder.ToString();
  }
  
  /// <summary>
  /// Round-trips the text through the encoding named by the resolved string. Characters that
  /// encoding cannot represent do not come back as they were.
  /// </summary>
  public static string ReencodeText(this string text) {
    Encoding encoding = Encoding.GetEncoding(StringResolver.ResolveString(-852704947));
    byte[] bytes = encoding.GetBytes(text);
    return encoding.GetString(bytes, 0, bytes.Length);
  }
  
  /// <summary>
  /// Parts that are empty after trimming are dropped. For "a, ,b" split on ',' the result is
  /// ["a","b"].
  /// </summary>
  public static List<string> SplitTrimmed(this string text, char[] separators) {
    List<string> parts = new List<string>();
    foreach (string str in text.Split(separators)) {
      string trimmed = str.Trim();
      if (trimmed.Length > 0)
        parts.Add(trimmed);
    }
    return parts;
  }
  
  /// <summary>
  /// Trace "abcde" with size 2: length goes 5→3 for "ab", 3→1 for "cd", then 1→-1. The negative
  /// remainder shortens the last chunk to 2 + (-1) = 1 character, "e".
  /// </summary>
  public static List<string> ChunkString(this string text, int size) {
    int length = text.Length;
    int startIndex = 0;
    List<string> chunks = new List<string>();
    while (length > 0) {
      length -= size;
      chunks.Add(text.Substring(startIndex, length < 0 ? size + length : size));
      startIndex += size;
    }
    return chunks;
  }
  
  /// <summary>
  /// Counts UTF-16 code units, so a surrogate pair adds two to Surrogate. Keys come out in enum
  /// order.
  /// </summary>
  public static SortedDictionary<UnicodeCategory, uint> CountCategories(this string text) {
    SortedDictionary<UnicodeCategory, uint> sortedDictionary = new SortedDictionary<UnicodeCategory, uint>();
    foreach (char ch in text) {
      UnicodeCategory unicodeCategory = char.GetUnicodeCategory(ch);
      if (sortedDictionary.ContainsKey(unicodeCategory))
        sortedDictionary[unicodeCategory] = sortedDictionary[unicodeCategory] + 1U;
      else
        sortedDictionary[unicodeCategory] = 1U;
    }
    return sortedDictionary;
  }
  
  /// <summary>
  /// Runs of characters in the given category become the parts, and every other character acts as a
  /// dropped separator. Trace "ab,,c" with LowercaseLetter: ["ab","","c"]. With RemoveEmptyEntries
  /// the result is ["ab","c"].
  /// </summary>
  public static List<string> SplitByCategory(this string text, UnicodeCategory category, StringSplitOptions options) {
    List<string> parts = new List<string>();
    StringBuilder stringBuilder = new StringBuilder();
    foreach (char ch in text) {
      if (char.GetUnicodeCategory(ch) == category)
        stringBuilder.Append(ch);
      else if (options != StringSplitOptions.RemoveEmptyEntries || stringBuilder.Length > 0) {
        parts.Add(stringBuilder.ToString());
        stringBuilder.Clear();
      }
    }
    if (options != StringSplitOptions.RemoveEmptyEntries || stringBuilder.Length > 0)
      parts.Add(stringBuilder.ToString());
    return parts;
  }
}
