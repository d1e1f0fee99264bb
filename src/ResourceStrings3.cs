/*
 * Looks up localized strings through a ResourceManager created on first use from the type held in
 * resourceOwnerType, and formats messages with string.Format. UsingResourceKeys returns false, so
 * each formatting method takes its string.Format branch rather than the join branch.
 */
using System;
using System.Resources;
using System.Runtime.CompilerServices;

internal static class ResourceStrings3
{
  private static ResourceManager resourceManager;
  private static readonly System.Type resourceOwnerType = typeof (cr);

  /// <summary>
  /// The manager is created on the first call and reused after that; the owner type decides which
  /// embedded resources it reads.
  /// </summary>
  private static ResourceManager GetResourceManager() => resourceManager ?? (resourceManager = new ResourceManager(GetResourceOwnerType()));

  /// <summary>
  /// Inlining is turned off for this method; because it returns false, every formatter below uses
  /// string.Format.
  /// </summary>
  [MethodImpl(MethodImplOptions.NoInlining)]
  private static bool UsingResourceKeys() => false;

  internal static string GetLocalizedString(string key, string defaultValue)
  {
    string str = null;
    try
    {
      str = GetResourceManager().GetString(key);
    }
    catch (MissingManifestResourceException)
    {
    }
    // A lookup that returns the key itself yields the default when one is given: key "X", lookup
    // "X", default "Y" gives "Y". Otherwise the lookup result comes back, and it stays null when
    // the manifest resource is missing.
    return defaultValue != null && string.Equals(key, str, StringComparison.Ordinal) ? defaultValue : str;
  }

  internal static string FormatLocalized(string format, object[] args)
  {
    // A null argument array returns the format untouched, so braces in it are never parsed.
    if (args == null)
      return format;
    if (UsingResourceKeys())
      return format + string.Join(StringResolver.ResolveString(-852703226), args);
    return string.Format(format, args);
  }

  internal static string FormatLocalizedOne(string format, object arg0)
  {
    return UsingResourceKeys() ? string.Join(StringResolver.ResolveString(-852703226), new object[] { format, arg0 }) : string.Format(format, arg0);
  }

  internal static string FormatLocalizedTwo(string format, object arg0, object arg1)
  {
    if (!UsingResourceKeys())
      return string.Format(format, arg0, arg1);
    return string.Join(StringResolver.ResolveString(-852703226), new object[] { format, arg0, arg1 });
  }

  internal static string FormatLocalizedThree(string format, object arg0, object arg1, object arg2)
  {
    if (!UsingResourceKeys())
      return string.Format(format, arg0, arg1, arg2);
    return string.Join(StringResolver.ResolveString(-852703226), new object[] { format, arg0, arg1, arg2 });
  }

  internal static System.Type GetResourceOwnerType() => resourceOwnerType;

  internal static string GetDefaultMessage()
  {
    // The default is null, so the raw lookup result is returned, even when that is the key itself
    // or null.
    return GetLocalizedString(StringResolver.ResolveString(-852703201), null);
  }
}
