/*
 * Builds Uri objects from path strings. ToRelativeOrAbsoluteUri reads Application.Current and
 * prefixes the path with a resolved string before parsing.
 */
using System;
using System.Windows;

public static class UriFactory
{
	public static Uri ToRelativeOrAbsoluteUri(string path)
	{
		_ = Application.Current;
		string text = StringResolver.ResolveString(-852704937);
		return new Uri(text + path, UriKind.RelativeOrAbsolute);
	}

	public static Uri ToRelativeUri(string path)
	{
		return new Uri(path, UriKind.Relative);
	}

	public static Uri ToAbsoluteUri(string path)
	{
		return new Uri(path, UriKind.Absolute);
	}
}
