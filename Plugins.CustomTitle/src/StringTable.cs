/*
 * Loads a string table from an embedded resource on first use and returns strings by integer id.
 * The resource name comes from DecodeChars(0). The stream is read with BinaryReader.ReadString
 * until its end, and each string is keyed by its start offset plus 82, XORed with 13700. Lookup
 * throws for an unknown id.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal sealed class StringTable
{
    public static string GetString(int id) => StringStore.Instance.Lookup(id);

    public static string DecodeChars(int key)
    {
        char[] charArray = "*4(\u0013".ToCharArray();
        int index = charArray.Length;
        // Walks the characters from last to first, XORing each with 95 and the key.
        while (--index >= 0)
            charArray[index] = (char) (charArray[index] ^ 95 ^ key);
        return new string(charArray);
    }

    internal static int ResolveCode(int code)
    {
        return code != 86 ? -1 : -32;
    }

    private sealed class StringStore
    {
        private static readonly TextDecoder decoder;
        public static readonly StringStore Instance;
        private Dictionary<int, string> strings;

        static StringStore()
        {
            decoder = new TextDecoder(DecodeChars);
            Instance = new StringStore();
        }

        private StringStore()
        {
            Stream manifestResourceStream = ah.jy(Assembly.GetExecutingAssembly().GetManifestResourceStream(decoder(0)));
            long length = manifestResourceStream.Length;
            BinaryReader binaryReader = new BinaryReader(manifestResourceStream);
            this.strings = new Dictionary<int, string>();
            while (manifestResourceStream.Position < length)
                this.strings.Add((int) manifestResourceStream.Position + 82 ^ 13700, binaryReader.ReadString());
        }

        public string Lookup(int id) => this.strings[id];
    }

    private delegate string TextDecoder(int key);
}
