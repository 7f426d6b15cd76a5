/*
 * Helpers for the tests: a temporary folder that removes itself on disposal, plus byte builders
 * for tagged media. The builders cover ID3v1 trailers, ID3v2 tags and frames, ASF objects and Ogg
 * pages. Each builder returns a byte array, and Concat joins them in order, so a test nests
 * builder calls to assemble a whole file.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

// Helpers' switches and MediaBrowser.isMusicScanViaAlbum are static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MediaFileInfo.Tests
{
    /// <summary>
    /// A temporary folder for the files a test writes.
    /// </summary>
    public sealed class TempFolder : IDisposable
    {
        /// <summary>
        /// A fresh GUID-named path under the system temp folder, which is created only when the
        /// first file is written.
        /// </summary>
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString());

        public string Write(string name, byte[] data)
        {
            string file = System.IO.Path.Combine(Path, name);
            // Creates any nested folders in the name, such as "sub" or ".hidden", before the file
            // is written.
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            File.WriteAllBytes(file, data);
            return file;
        }

        public void Dispose()
        {
            // If nothing was ever written, the folder does not exist.
            if (Directory.Exists(Path))
                Directory.Delete(Path, true);
        }
    }

    /// <summary>
    /// Builds the bytes of tagged media files.
    /// </summary>
    public static class TestData
    {
        public static byte[] Concat(params byte[][] parts)
        {
            return parts.SelectMany(part => part).ToArray();
        }

        public static byte[] Ascii(string text)
        {
            return Encoding.ASCII.GetBytes(text);
        }

        public static byte[] Utf16(string text)
        {
            // UTF-16 little-endian with a two-byte terminator, so "One" becomes 8 bytes.
            return Encoding.Unicode.GetBytes(text + "\0");
        }

        private static byte[] Padded(string text, int length)
        {
            byte[] data = new byte[length];
            // The text is copied into a zero-filled buffer, so shorter text is padded with zeros,
            // and text longer than length makes CopyTo throw.
            Ascii(text).CopyTo(data, 0);
            return data;
        }

        #region ID3
        public static byte[] Id3v1(string title, string artist, string album, string year, string comment, byte track)
        {
            // 64 zero bytes stand in for audio before the 128-byte trailer (3+30+30+30+4+28+3).
            // The last three bytes are a zero, the track number and a zero genre.
            return Concat(new byte[64], Ascii("TAG"), Padded(title, 30), Padded(artist, 30), Padded(album, 30),
                Padded(year, 4), Padded(comment, 28), new byte[] { 0, track, 0 });
        }

        /// <summary>
        /// An ID3v2 tag of the given minor version, followed by some audio bytes.
        /// </summary>
        public static byte[] Id3v2(byte version, int padding, params byte[][] frames)
        {
            // The size counts the frames and the padding but not the 10-byte header.
            int size = frames.Sum(frame => frame.Length) + padding;
            // The size is split into four 7-bit groups. For example, 200 gives the bytes 0, 0, 1,
            // 72.
            byte[] header = { (byte)'I', (byte)'D', (byte)'3', version, 0, 0,
                (byte)(size >> 21 & 0x7F), (byte)(size >> 14 & 0x7F), (byte)(size >> 7 & 0x7F), (byte)(size & 0x7F) };
            return Concat(header, Concat(frames), new byte[padding], Enumerable.Repeat((byte)0xFF, 16).ToArray());
        }

        /// <summary>
        /// A frame with a three-letter (ID3v2.2) or four-letter (ID3v2.3, syncsafe size for ID3v2.4) id.
        /// </summary>
        public static byte[] Frame(string id, byte[] data, byte version = 3)
        {
            // For version 4 the size is spread into 7-bit groups. For example, 200 becomes 0x148,
            // the syncsafe form of 200.
            int length = version == 4 ? (data.Length & 0x7F) | (data.Length << 1 & 0x7F00) | (data.Length << 2 & 0x7F0000) : data.Length;
            // On a little-endian machine, reversing the bytes gives big-endian order. Skipping
            // then keeps three bytes for a three-letter id or four for a four-letter one.
            byte[] size = BitConverter.GetBytes(length).Reverse().Skip(4 - id.Length).ToArray();
            // Only four-letter ids get the two flag bytes.
            return Concat(Ascii(id), size, new byte[id.Length == 4 ? 2 : 0], data);
        }

        public static byte[] TextFrame(string id, string text)
        {
            // The leading 0 selects ISO-8859-1, and the trailing 0 ends the text.
            return Frame(id, Concat(new byte[] { 0 }, Encoding.Latin1.GetBytes(text), new byte[] { 0 }));
        }
        #endregion

        #region ASF
        public static byte[] AsfObject(string guid, params byte[][] data)
        {
            byte[] body = Concat(data);
            // The object size includes its own 24-byte header, which is a 16-byte GUID plus an
            // 8-byte length.
            return Concat(new Guid(guid).ToByteArray(), BitConverter.GetBytes((ulong)(24 + body.Length)), body);
        }

        public static byte[] Asf(params byte[][] objects)
        {
            byte[] body = Concat(objects);
            // The header object adds 30 bytes to its body: GUID 16, size 8, object count 4 and the
            // two bytes 1 and 2.
            return Concat(new Guid("75B22630-668E-11CF-A6D9-00AA0062CE6C").ToByteArray(), BitConverter.GetBytes((ulong)(30 + body.Length)),
                BitConverter.GetBytes((uint)objects.Length), new byte[] { 1, 2 }, body);
        }

        public static byte[] AsfContentDescription(string title, string author)
        {
            // Both lengths are in bytes and include the terminator. The six zero bytes fill the
            // three remaining length fields.
            return AsfObject("75B22633-668E-11CF-A6D9-00AA0062CE6C", BitConverter.GetBytes((ushort)Utf16(title).Length),
                BitConverter.GetBytes((ushort)Utf16(author).Length), new byte[6], Utf16(title), Utf16(author));
        }

        /// <summary>
        /// A File Properties Object with the play duration in seconds and the preroll in milliseconds.
        /// </summary>
        public static byte[] AsfFileProperties(ulong seconds, ulong preroll)
        {
            // The duration is written in 100-nanosecond units with the preroll added. For example,
            // 3 s with a 500 ms preroll gives 30,000,000 + 5,000,000.
            return AsfObject("8CABDCA1-A947-11CF-8EE4-00C00C205365", new byte[40], BitConverter.GetBytes(seconds * 10000000 + preroll * 10000),
                new byte[8], BitConverter.GetBytes(preroll), new byte[16]);
        }
        #endregion

        #region Ogg
        public static byte[] OggPage(long granulePosition, byte[] lacing, params byte[][] packets)
        {
            // After "OggS", version and header-type bytes of zero come the granule position and 12
            // zero bytes, then the segment count taken from the lacing array's length.
            return Concat(Ascii("OggS"), new byte[2], BitConverter.GetBytes(granulePosition), new byte[12],
                new byte[] { (byte)lacing.Length }, lacing, Concat(packets));
        }
        #endregion
    }
}
