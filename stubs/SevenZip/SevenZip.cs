// Stand-in for the SevenZipSharp library (not served by the package registry): only the two calls
// that AT.Helpers.Cryptography makes. The LZMA work is handed on to SharpCompress; the bytes are
// laid out as an .lzma stream: 5 bytes of coder properties, the 8-byte uncompressed length, the data.
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SevenZip
{
    public static class SevenZipCompressor
    {
        public static byte[] CompressBytes(byte[] data)
        {
            var compressed = new MemoryStream();
            using (var lzma = new LzmaStream(new LzmaEncoderProperties(), false, compressed))
            {
                compressed.Write(lzma.Properties, 0, lzma.Properties.Length);
                compressed.Write(BitConverter.GetBytes((long)data.Length), 0, 8);
                lzma.Write(data, 0, data.Length);
            }
            return compressed.ToArray();
        }
    }

    public static class SevenZipExtractor
    {
        public static byte[] ExtractBytes(byte[] data)
        {
            var properties = data.AsSpan(0, 5).ToArray();
            var length = BitConverter.ToInt64(data, 5);
            var input = new MemoryStream(data, 13, data.Length - 13);
            var output = new MemoryStream();
            using (var lzma = new LzmaStream(properties, input, input.Length, length))
            {
                lzma.CopyTo(output);
            }
            return output.ToArray();
        }
    }
}
