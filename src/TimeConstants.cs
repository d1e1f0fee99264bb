/*
 * Exposes TimeSpan.MinValue, the most negative TimeSpan, as a shared read-only value.
 */
using System;



static class TimeConstants
{ 
    public static readonly TimeSpan MinimumSpan = TimeSpan.MinValue;
}
