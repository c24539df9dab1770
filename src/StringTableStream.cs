/// <summary>
/// Prepares the string table's resource stream for reading; the stream is read as it is.
/// </summary>
internal static class StringTableStream
{
    public static Stream Prepare(Stream stream)
    {
        return stream;
    }
}
