// Stand-ins for the resource owner types that the ResourceStrings classes hand to ResourceManager.
// Their resources are hidden and none is shipped, so every lookup through them finds nothing.

internal sealed class fg
{
}

internal sealed class ResourceHolder
{
}

internal sealed class cr
{
}
