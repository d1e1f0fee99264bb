/// <summary>
/// Argument names given to the argument exceptions that ThrowHelper builds.
/// </summary>
internal enum SpanFieldKind
{
    start,
    length,
    array,
    offset,
    startIndex,
    endIndex,
    startSegment,
    endSegment,
    minimumBufferSize,
}
