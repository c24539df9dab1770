/// <summary>
/// Prepares the string table's resource stream for reading; the stream is read as it is.
/// </summary>
internal static class x
{
    public static Stream fv(Stream stream)
    {
        return stream;
    }
}
