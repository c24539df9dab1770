/*
 * Provides the string lookups the plugins use, loading every entry from an embedded resource when
 * StringTable is first touched. The resource name comes from DecodeChars with key 0, the stream
 * passes through StringTableStream.Prepare, and entries are read back to back as length-prefixed
 * strings. Each key is derived from the offset where its entry starts.
 */
using System.Reflection;

internal sealed class StringResources
{
    private sealed class StringTable
    {
        private static readonly KeyDecoder Decoder;
        public static readonly StringTable Instance;

        private Dictionary<int, string> _strings;

        static StringTable()
        {
            // Decoder must be set before Instance, since the instance constructor calls it.
            Decoder = new KeyDecoder(DecodeChars);
            Instance = new StringTable();
        }

        private StringTable()
        {
            var stream = StringTableStream.Prepare(Assembly.GetExecutingAssembly().GetManifestResourceStream(Decoder(0)));
            var binaryReader = new BinaryReader(stream);
            _strings = new Dictionary<int, string>();
            long length = stream.Length;
            while (stream.Position < length)
            {
                // Addition binds tighter than XOR, so the key is (offset + 54) ^ 18482; offset 0
                // gives 18436. Position is read before ReadString, so the start offset is used,
                // and a repeated key would make Add throw.
                _strings.Add((int)stream.Position + 54 ^ 18482, binaryReader.ReadString());
            }
        }

        public string Lookup(int id)
        {
            // An id with no entry throws KeyNotFoundException.
            return _strings[id];
        }
    }

    private delegate string KeyDecoder(int key);

    public static string GetString(int id)
    {
        return StringTable.Instance.Lookup(id);
    }

    public static string DecodeChars(int key)
    {
        char[] array = "ÅÙÊÌÄ".ToCharArray();
        int num = array.Length;
        while ((num -= 1) >= 0)
        {
            // The shift is evaluated before both XORs, and characters are rewritten from last to
            // first.
            array[num] = ((char)(array[num] ^ 0x11C0 >> 5 ^ key));
        }
        return new string(array);
    }
}
