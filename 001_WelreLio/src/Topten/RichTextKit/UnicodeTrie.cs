using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Topten.RichTextKit
{
    internal static class BinaryReaderExtensions
    {
        /// <summary>
        /// Reverses the four bytes so a big-endian value reads correctly on a little-endian host,
        /// where BitConverter uses host byte order.
        /// </summary>
        public static int ReadInt32BE(this BinaryReader reader)
        {
            var b = reader.ReadBytes(4);
            Array.Reverse(b);
            return BitConverter.ToInt32(b, 0);
        }

        public static uint ReadUInt32BE(this BinaryReader reader)
        {
            var b = reader.ReadBytes(4);
            Array.Reverse(b);
            return BitConverter.ToUInt32(b, 0);
        }
        
        public static void WriteBE(this BinaryWriter writer, int value)
        {
            var b = BitConverter.GetBytes(value);
            Array.Reverse(b);
            writer.Write(b);
        }

        public static void WriteBE(this BinaryWriter writer, uint value)
        {
            var b = BitConverter.GetBytes(value);
            Array.Reverse(b);
            writer.Write(b);
        }
    }

    public static class UnicodeClasses
    {
        static UnicodeTrie _bidiTrie;

        static UnicodeClasses()
        {
            // Loaded once per process. Every lookup below goes through this trie.
            _bidiTrie = new UnicodeTrie(typeof(UnicodeClasses).Assembly.GetManifestResourceStream("WelreLio.SkiaCommon.RichTextKit.Resources.BidiClasses.trie"));
        }

        internal static Directionality Directionality(int codePoint)
        {
            // The bidi class sits in the top byte of the stored value. For example, 0x05xxxxxx
            // gives class 5.
            return (Directionality)(byte)(_bidiTrie.Get(codePoint) >> 24);
        }

        internal static BidiClass GetBidiClass(int codePoint) => (BidiClass)Directionality(codePoint);

        internal static LineBreakClass GetLineBreakClass(int codePoint) => (LineBreakClass)(byte)(_bidiTrie.Get(codePoint) >> 16);

        public static uint BidiData(int codePoint)
        {
            return _bidiTrie.Get(codePoint);
        }
    }

    // A CodePoint Trie is a special data structure that allows efficient
    // retrieval of data for individual code points. It uses significantly
    // less memory than u32 arrays or hash maps.
    //
    // When your set of Unicode code points is organized such that each code point
    // is close to the previous (and with uniformly-distributed data), a
    // UnicodeTrie is likely to be the fastest data structure.
    internal class UnicodeTrie
    {
        int[] _data;
        int _highStart;
        uint _errorValue;

        public UnicodeTrie(Stream stream)
        {
            // Read the header
            int dataLength;
            // The header is three big-endian words: highStart, the error value, and the data
            // length in bytes. The reader leaves the stream open so the compressed data that
            // follows can still be read.
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                _highStart = reader.ReadInt32BE();
                _errorValue = reader.ReadUInt32BE();
                // The length is stored in bytes, so dividing by 4 gives the word count. For
                // example, 4096 bytes gives 1024 ints.
                dataLength = reader.ReadInt32BE() / 4;
            }

            // Read the words
            using (var ds = new DeflateStream(stream, CompressionMode.Decompress, true))
            using (var ds2 = new DeflateStream(ds, CompressionMode.Decompress, true))
            using (var reader = new BinaryReader(ds2, Encoding.UTF8, true))
            {
                _data = new int[dataLength];
                for (int i = 0; i < _data.Length; i++)
                {
                    _data[i] = reader.ReadInt32();
                }
            }
        }

        public UnicodeTrie(byte[] buf) : this(new MemoryStream(buf))
        {
        }

        internal UnicodeTrie(int[] data, int highStart, uint errorValue)
        {
            _data = data;
            _highStart = highStart;
            _errorValue = errorValue;
        }

        internal void Save(Stream stream)
        {
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                // Write the header
                writer.WriteBE(_highStart);
                writer.WriteBE(_errorValue);
                writer.WriteBE(_data.Length * 4);
            }

            // Write the data
            using (var ds = new DeflateStream(stream, CompressionLevel.Optimal, true))
            using (var ds2 = new DeflateStream(ds, CompressionLevel.Optimal, true))
            using (var writer = new BinaryWriter(ds2, Encoding.UTF8, true))
            {
                foreach (var i in _data)
                {
                    writer.Write(i);
                }

                // Flushing from the innermost writer outward pushes buffered bytes through each
                // compression layer.
                writer.Flush();
                ds2.Flush();
                ds.Flush();
            }
        }

        // Get the value for a code point as stored in the Trie.
        // 
        // @param codePoint the code point
        // @return the value
        public uint Get(int codePoint)
        {
            // Anything outside 0..0x10FFFF returns the error value instead of indexing the table.
            if (codePoint < 0 || codePoint > 0x10ffff)
                return _errorValue;

            int index;
            if ((codePoint < 0xd800) || (codePoint > 0xdbff && codePoint <= 0xffff))
            {
                // The code point is in the range 0..0xd7ff or 0xdc00..0xffff, with one data lookup.
                // Ignore the lower 5 bits of the code point and add the upper bits to the index block base for the position of the data block.
                // The lower 5 bits are used as the index within the data block.
                index = (_data[codePoint >> 5] << 2) + (codePoint & 0x1f);
                return (uint)_data[index];
            }


            if (codePoint <= 0xffff)
            {
                // The code point is in the range 0xd800..0xdbff (a lead surrogate).
                // With surrogate data handling, there is another lookup in the 2nd-level index table.
                index = (_data[0x800 + ((codePoint - 0xd800) >> 5)] << 2) + (codePoint & 0x1f);
                return (uint)_data[index];
            }

            if (codePoint < _highStart)
            {
                // Supplementary code points take two index steps: 11 high bits, then 6 middle
                // bits, then the low 5 bits within the block.
                index = _data[0x820 + (codePoint >> 11)];
                index = _data[index + ((codePoint >> 5) & 0x3f)];
                index = (index << 2) + (codePoint & 0x1f);
                return (uint)_data[index];
            }

            // All code points from highStart upward share the value stored four words before the
            // end.
            return (uint)_data[_data.Length - 4];
        }
    }
}
