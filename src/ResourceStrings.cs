/*
 * Looks up message strings through a ResourceManager built for the type from GetResourceType and
 * formats them with string.Format. The manager is created on first use and cached. Each message
 * method resolves its key through StringResolver and passes it to GetResourceString with no
 * default, so it can return null when the resource is missing.
 */
using System;
using System.Resources;
using System.Runtime.CompilerServices;

internal static class ResourceStrings
{
	private static ResourceManager resourceManager;

	private static readonly Type resourceType = typeof(fg);

	/// <summary>
	/// The manager is created on the first call and stored in the static field, so later calls
	/// reuse it.
	/// </summary>
	private static ResourceManager GetResourceManager()
	{
		ResourceManager manager = resourceManager;
		if (manager == null)
		{
			manager = new ResourceManager(GetResourceType());
			resourceManager = manager;
		}
		return manager;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static bool UseResourceKeys()
	{
		return false;
	}

	/// <summary>
	/// A missing resource manifest is swallowed, which leaves text null. If the lookup returns the
	/// key itself and a default is given, the default is returned instead. For example, with key
	/// "X", lookup "X" and default "Y", the result is "Y". Otherwise the looked-up text, possibly
	/// null, is returned as is.
	/// </summary>
	internal static string GetResourceString(string key, string defaultString)
	{
		string text = null;
		try
		{
			text = GetResourceManager().GetString(key);
		}
		catch (MissingManifestResourceException)
		{
		}
		if (defaultString != null && key.Equals(text, StringComparison.Ordinal))
		{
			return defaultString;
		}
		return text;
	}

	/// <summary>
	/// With null args the format string is returned untouched, with no placeholder substitution and
	/// no exception for unmatched braces.
	/// </summary>
	internal static string Format(string format, object[] args)
	{
		if (args != null)
		{
			if (UseResourceKeys())
			{
				return format + string.Join(StringResolver.ResolveString(-852703226), args);
			}
			return string.Format(format, args);
		}
		return format;
	}

	internal static string FormatOne(string format, object arg0)
	{
		if (UseResourceKeys())
		{
			return string.Join(StringResolver.ResolveString(-852703226), new object[2]
			{
				format,
				arg0
			});
		}
		return string.Format(format, arg0);
	}

	internal static string FormatTwo(string format, object arg0, object arg1)
	{
		if (UseResourceKeys())
		{
			return string.Join(StringResolver.ResolveString(-852703226), new object[3]
			{
				format,
				arg0,
				arg1
			});
		}
		return string.Format(format, arg0, arg1);
	}

	internal static string FormatThree(string format, object arg0, object arg1, object arg2)
	{
		if (UseResourceKeys())
		{
			return string.Join(StringResolver.ResolveString(-852703226), new object[4]
			{
				format,
				arg0,
				arg1,
				arg2
			});
		}
		return string.Format(format, arg0, arg1, arg2);
	}

	internal static Type GetResourceType()
	{
		return resourceType;
	}

	/// <summary>
	/// With a null default, GetResourceString returns whatever the lookup gave, including null.
	/// </summary>
	internal static string GetEqualsNotSupportedMessage()
	{
		return GetResourceString(StringResolver.ResolveString(-852703019), null);
	}

	internal static string GetHashCodeNotSupportedMessage()
	{
		return GetResourceString(StringResolver.ResolveString(-852703089), null);
	}

	internal static string GetMessageC()
	{
		return GetResourceString(StringResolver.ResolveString(-852702338), null);
	}

	internal static string GetMessageD()
	{
		return GetResourceString(StringResolver.ResolveString(-852702423), null);
	}

	internal static string GetMessageE()
	{
		return GetResourceString(StringResolver.ResolveString(-852702460), null);
	}

	internal static string GetMessageF()
	{
		return GetResourceString(StringResolver.ResolveString(-852702447), null);
	}

	internal static string GetMessageG()
	{
		return GetResourceString(StringResolver.ResolveString(-852702219), null);
	}

	internal static string GetMessageH()
	{
		return GetResourceString(StringResolver.ResolveString(-852702249), null);
	}

	internal static string GetMessageI()
	{
		return GetResourceString(StringResolver.ResolveString(-852702327), null);
	}

	internal static string GetMessageJ()
	{
		return GetResourceString(StringResolver.ResolveString(-852702619), null);
	}

	internal static string GetMessageK()
	{
		return GetResourceString(StringResolver.ResolveString(-852702650), null);
	}

	internal static string GetMessageL()
	{
		return GetResourceString(StringResolver.ResolveString(-852702658), null);
	}

	internal static string GetMessageM()
	{
		return GetResourceString(StringResolver.ResolveString(-852702718), null);
	}
}
