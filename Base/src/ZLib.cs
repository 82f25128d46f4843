/*
 * Builds and reads zlib streams. DeflateStream produces the raw deflate body, and this code adds
 * the two-byte header before it and the big-endian Adler-32 of the input after it. The q methods
 * add or strip a further 4-byte big-endian length of the uncompressed data: qCompress calls
 * zCompress, and qUncompress calls zUncompress. Decompression skips the header and trailer without
 * checking the checksum.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;

namespace Base
{
    public class ZLib
    {
        /// <summary>
        /// zlib header for deflate with a 32 KB window; 0x78DA is 30938, which is 31 × 998, as the
        /// format's check requires.
        /// </summary>
        private static byte[] ZLIBHEADER = { 0x78, 0xDA };

        /// <summary>
        /// Adler-32 modulus, the largest prime below 65536.
        /// </summary>
        private static readonly uint Modulus = 65521;

        public static byte[] qCompress(byte[] input, int offset, int size)
        {
            using (MemoryStream mem = new MemoryStream())
            {
                qCompress(input, offset, size, mem);
                return mem.ToArray();
            }
        }

        public static void qCompress(byte[] input, int offset, int size, System.IO.Stream compressStream)
        {
            // Big-endian length prefix: a size of 1000 is written as 00 00 03 E8.
            byte[] qSize = { (byte)(size >> 24 & 0xFF), (byte)(size >> 16 & 0xFF), (byte)(size >> 8 & 0xFF), (byte)(size & 0xFF) };
            compressStream.Write(qSize, 0, qSize.Length);

            zCompress(input, offset, size, compressStream);
        }

        public static void zCompress(byte[] input, int offset, int size, System.IO.Stream compressStream)
        {
            compressStream.Write(ZLIBHEADER, 0, 2);
            // leaveOpen keeps the caller's stream open for the trailer, and closing flushes the
            // final deflate block before the checksum is written.
            using (DeflateStream defStream = new DeflateStream(compressStream, CompressionMode.Compress, true))
            {
                defStream.Write(input, offset, size);
                defStream.Close();
            }
            uint checksum = Adler32(input, offset, size);
            byte[] zsum = { (byte)(checksum >> 24 & 0xffU), (byte)(checksum >> 16 & 0xffU), (byte)(checksum >> 8 & 0xffU), (byte)(checksum & 0xffU) };
            compressStream.Write(zsum, 0, zsum.Length);
        }

        /// <summary>
        /// Adler-32: s1 is 1 plus the byte sum and s2 the sum of the s1 values, both modulo 65521.
        /// For the bytes {1, 2}, s1 goes 2 then 4 and s2 goes 2 then 6, giving (6 &lt;&lt; 16) + 4
        /// = 393220.
        /// </summary>
        private static uint Adler32(byte[] data, int offset, int length)
        {
            uint s1 = 1;
            uint s2 = 0;
            for (int i = 0; i < length; i++)
            {
                s1 = (s1 + data[offset + i]) % Modulus;
                s2 = (s2 + s1) % Modulus;
            }
            return (s2 << 16) + s1;
        }

        public static byte[] qUncompress(byte[] input)
        {
            try
            {
                // The prefix bytes only size the initial capacity, since MemoryStream grows as
                // needed. Any exception, such as input shorter than four bytes or corrupt deflate
                // data, returns null.
                using (MemoryStream mem = new MemoryStream(input[0] * 0xFF * 0xFF * 0xFF + input[1] * 0xFF * 0xFF + input[2] * 0xFF + input[3]))
                {
                    qUncompress(input, mem);
                    return mem.ToArray();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static void qUncompress(byte[] input, System.IO.Stream decompressedStream)
        {
            // Skips the 4-byte length prefix.
            zUncompress(input, 4, input.Length - 4, decompressedStream);
        }

        public static void zUncompress(byte[] input, int offset, int length, System.IO.Stream decompressedStream)
        {
            // Skips the 2-byte zlib header and leaves out the 4-byte Adler-32 trailer, so the
            // checksum is never read.
            using (MemoryStream compStream = new MemoryStream(input, offset + 2, length - (2 + 4)))
            {
                using (DeflateStream zlibStream = new DeflateStream(compStream, CompressionMode.Decompress))
                {
                    zlibStream.CopyTo(decompressedStream);
                }
            }
        }
    }
}
