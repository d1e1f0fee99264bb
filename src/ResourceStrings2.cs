/*
 * Looks up strings in the resources tied to ResourceHolder through a ResourceManager, which is
 * created on first use and cached. The LoadText methods each fetch one string, with a key resolved
 * through StringResolver. FormatResource uses the key as a format string, because UseResourceKeys
 * returns false and so the joining branches are never taken.
 */
using System;
using System.Runtime.CompilerServices;

internal static class ResourceStrings2 {

    private static System.Resources.ResourceManager resourceMan;

    private static readonly Type resourceType = typeof(ResourceHolder);

    /// <summary>
    /// The manager is built on the first call and cached in resourceMan, so later calls reuse it.
    /// </summary>
    private static System.Resources.ResourceManager GetResourceManager() {
        System.Resources.ResourceManager temp = resourceMan;
        if (temp == null) {
            temp = new System.Resources.ResourceManager(GetResourceType());
            resourceMan = temp;
        }
        return temp;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool UseResourceKeys() {
        return false;
    }

    /// <summary>
    /// A missing manifest resource is swallowed, leaving the result null. When original is given
    /// and the lookup returned the key itself, original is returned instead of the key.
    /// </summary>
    internal static string GetResourceString(string key, string original) {
        string val = null;
        try {
            val = GetResourceManager().GetString(key);
        } catch (global::System.Resources.MissingManifestResourceException) { }

        if (original != null && key.Equals(val, StringComparison.Ordinal)) {
            return original;
        } else {
            return val;
        }
    }

    /// <summary>
    /// A null array returns the key unformatted; otherwise string.Format fills the key's
    /// placeholders from the array.
    /// </summary>
    internal static string FormatResource(string key, object[] pobjArray) {
        if (pobjArray != null) {
            if (UseResourceKeys()) {
                return key + String.Join(StringResolver.ResolveString(-852703226), pobjArray);
            }
            return string.Format(key, pobjArray);
        }

        return key;
    }

    internal static string FormatResource(string key, object parm) {
        if (UseResourceKeys()) {
            return String.Join(StringResolver.ResolveString(-852703226), new object[] { key, parm });
        } else {
            return string.Format(key, parm);
        }
    }

    internal static string FormatResource(string key, object parm1, object parm2) {
        if (UseResourceKeys()) {
            return String.Join(StringResolver.ResolveString(-852703226), new object[] { key, parm1, parm2 });
        } else {
            return string.Format(key, parm1, parm2);
        }
    }

    internal static string FormatResource(string key, object parm1, object parm2, object parm3) {
        if (UseResourceKeys()) {
            return String.Join(StringResolver.ResolveString(-852703226), new object[] { key, parm1, parm2, parm3 });
        } else {
            return string.Format(key, parm1, parm2, parm3);
        }
    }

    internal static Type GetResourceType() {
        return resourceType;
    }

    /// <summary>
    /// Passing null as original means the result is the resource value, or null when it is not
    /// found.
    /// </summary>
    internal static string LoadTextA() {
        return GetResourceString(StringResolver.ResolveString(-852702490), null);
    }

    internal static string LoadTextB() {
        return GetResourceString(StringResolver.ResolveString(-852702500), null);
    }

    internal static string LoadTextC() {
        return GetResourceString(StringResolver.ResolveString(-852702577), null);
    }

    internal static string LoadTextD() {
        return GetResourceString(StringResolver.ResolveString(-852701843), null);
    }

    internal static string LoadTextE() {
        return GetResourceString(StringResolver.ResolveString(-852701840), null);
    }
}
