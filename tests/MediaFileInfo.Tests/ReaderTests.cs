/*
 * Tests each reader on files built byte by byte in a temporary folder, or from a sample file, and
 * compares the fields it returns. The MP3 tests cover ID3v2.2 to v2.4, ID3v1 and the file-name
 * fallback. The ASF and Ogg tests check header-object walking, packets that span pages, and
 * rejection of other formats. The Shell tests read a video and a generated PDF through
 * GeneralShellVideo and GeneralShellDocument.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using MediaFileInfo.Enums;
using MediaFileInfo.FileFormats.Asf;
using MediaFileInfo.FileFormats.Ogg;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Writer;
using Xunit;
using static MediaFileInfo.Tests.TestData;

namespace MediaFileInfo.Tests
{
    public class ReaderTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test and calls Dispose after it, so every test
        /// writes into its own folder.
        /// </summary>
        private readonly TempFolder folder = new TempFolder();

        public void Dispose()
        {
            folder.Dispose();
        }

        private MediaFileInfo Mp3(string name, byte[] data)
        {
            // The stream is disposed as soon as ReadTag returns, so only the returned fields are
            // checked.
            using (MediaStream stream = new MediaStream(folder.Write(name, data)))
                return new Mp3(stream).ReadTag();
        }

        #region MP3
        [Theory]
        [InlineData(3)]
        [InlineData(4)]
        public void Mp3_ReadsId3v2Frames_AndThePictureExactly(byte version)
        {
            // Bytes 0 to 299 wrap through 0 and 255, so the picture only compares equal if it is
            // read by length and not cut at a zero byte.
            byte[] picture = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            byte[] apic = Frame("APIC", Concat(new byte[] { 0 }, Ascii("image/png\0"), new byte[] { 3 }, Ascii("cover\0"), picture), version);

            // APIC comes second, so the frames after it are only found if the reader steps over
            // the picture exactly. The TPE2 value "Band" must not replace the TPE1 artist.
            MediaFileInfo info = Mp3("a.mp3", Id3v2(version, 0, TextFrame("TIT2", "Song"), apic, TextFrame("TPE1", "Singér"), TextFrame("TPE2", "Band"), TextFrame("TALB", "Record"),
                TextFrame("TRCK", "3/12"), TextFrame("TYER", "2001"), TextFrame("TLEN", "185000")));

            // TRCK "3/12" must give 3, and TLEN 185000 ms is 185 s, which is "3:05".
            Assert.Equal(new object[] { "Song", "Singér", "Record", 3, "2001", "3:05", Filetype.Audio },
                new object[] { info.Title, info.Artist, info.Album, info.TrackNumber, info.Year, info.Length, info.Mediatype });
            Assert.Equal(picture, info.Picture);
        }

        [Fact]
        public void Mp3_ReadsEveryFrameOfAnId3v22TagWithoutPadding()
        {
            byte[] picture = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            // ID3v2.2 uses three-letter frame IDs, and PIC carries a three-character image format
            // instead of a MIME string.
            MediaFileInfo info = Mp3("a.mp3", Id3v2(2, 0, TextFrame("TT2", "Song"), Frame("PIC", Concat(new byte[] { 0 }, Ascii("PNG"), new byte[] { 3 }, Ascii("cover\0"), picture)),
                TextFrame("TP1", "Singer"), TextFrame("TAL", "Record"), TextFrame("TRK", "7")));

            // TRK is the last frame, so it is only read if parsing runs up to the tag's end.
            Assert.Equal(new object[] { "Song", "Singer", "Record", 7 }, new object[] { info.Title, info.Artist, info.Album, info.TrackNumber });
            Assert.Equal(picture, info.Picture);
        }

        [Fact]
        public void Mp3_ReadsId3v1_WhenThereIsNoId3v2()
        {
            MediaFileInfo info = Mp3("a.mp3", Id3v1("Song", "Singer", "Record", "1999", "Nice", 5));

            Assert.Equal(new object[] { "Song", "Singer", "Record", "1999", "Nice", 5 },
                new object[] { info.Title, info.Artist, info.Album, info.Year, info.Comment, info.TrackNumber });
        }

        [Theory]
        [InlineData("Some Song.mp3")]
        [InlineData("Some Song")]
        public void Mp3_WithoutTag_TakesTheFileName(string name)
        {
            // These are static and shared by all readers, so each test that depends on them sets
            // them itself.
            Helpers.isFilename = true;
            Helpers.isFullPath = Helpers.isSkipFile = false;

            // 200 zero bytes carry no tag; the expectation is the name with any ".mp3" removed, in
            // all three fields.
            MediaFileInfo info = Mp3(name, new byte[200]);

            Assert.Equal(new[] { "Some Song", "Some Song", "Some Song" }, new[] { info.Title, info.Artist, info.Album });
        }
        #endregion

        #region ASF and Ogg
        private static byte[] ExtendedContent(string name, ushort type, byte[] value)
        {
            // Builds one descriptor in the order ReadExtendedContentDescription reads it: name
            // length, name, value type, value length, value.
            return Concat(BitConverter.GetBytes((ushort)Utf16(name).Length), Utf16(name), BitConverter.GetBytes(type),
                BitConverter.GetBytes((ushort)value.Length), value);
        }

        [Fact]
        public void Wma_ReadsTheHeaderObjects()
        {
            // Types 0 and 3 cover both the string path and the DWORD path of ReadValue; the DWORD
            // 7 becomes "7" and then the track number 7.
            byte[] extended = AsfObject("D2D0A440-E307-11D2-97F0-00A0C95EA850", BitConverter.GetBytes((ushort)4),
                ExtendedContent("WM/AlbumTitle", 0, Utf16("Record")), ExtendedContent("WM/Year", 0, Utf16("2005")),
                ExtendedContent("WM/TrackNumber", 3, BitConverter.GetBytes(7u)), ExtendedContent("WM/Genre", 0, Utf16("Jazz")));
            // An object with an unknown GUID goes to ReadObject, which does nothing for WMA; Load
            // then seeks to its start plus its size, so the objects after it are still found.
            byte[] unknown = AsfObject(Guid.NewGuid().ToString(), new byte[37]);
            string file = folder.Write("a.wma", Asf(AsfFileProperties(65, 3000), unknown, AsfContentDescription("Song", "Singer"), extended));

            using (MediaStream stream = new MediaStream(file))
            {
                MediaFileInfo info = new WMA(stream).Load();

                // "1:05" is 65 seconds in the minutes:seconds form that ReadFileProperties writes.
                Assert.Equal(new object[] { "Song", "Singer", "Record", "2005", 7, "Jazz", "1:05", Filetype.Audio, file },
                    new object[] { info.Title, info.Artist, info.Album, info.Year, info.TrackNumber, info.Genre, info.Length, info.Mediatype, info.Filename });
            }
        }

        [Fact]
        public void Wmv_ReadsTheVideoDimensions()
        {
            // An audio Stream Properties object comes first, so the test shows that a stream type
            // other than video is passed over.
            byte[] audioStream = AsfObject("B7DC0791-A9B7-11CF-8EE6-00C00C205365", new Guid("F8699E40-5B4D-11CF-A8FD-00805F5C442B").ToByteArray(), new byte[60]);
            // After the stream-type GUID, WMV skips 38 bytes and then reads width and height as
            // 32-bit values, which is what the 38 zero bytes here line up with.
            byte[] videoStream = AsfObject("B7DC0791-A9B7-11CF-8EE6-00C00C205365", new Guid("BC19EFC0-5B4D-11CF-A8FD-00805F5C442B").ToByteArray(),
                new byte[38], BitConverter.GetBytes(640u), BitConverter.GetBytes(480u), new byte[45]);
            string file = folder.Write("a.wmv", Asf(AsfContentDescription("Movie", "Maker"), audioStream, videoStream));

            using (MediaStream stream = new MediaStream(file))
            {
                MediaFileInfo info = new WMV(stream).Load();

                Assert.Equal(new object[] { "Movie", "640 x 480", Filetype.Video }, new object[] { info.Title, info.Dimensions, info.Mediatype });
            }
        }

        [Fact]
        public void Ogg_ReadsACommentHeaderThatRunsOverTwoPages()
        {
            // 1 + 6 + 5 bytes put the sample rate 44100 at offset 12, and the total of 30 bytes
            // matches the single lacing value 30.
            byte[] identification = Concat(new byte[] { 1 }, Ascii("vorbis"), new byte[5], BitConverter.GetBytes(44100), new byte[14]);
            // The 300-byte DESCRIPTION makes the comment packet longer than 255 bytes, and
            // mixed-case names test the case-insensitive match.
            string[] comments = { "DESCRIPTION=" + new string('x', 300), "title=Song", "Artist=Singer", "ALBUM=Record", "DATE=2010", "TRACKNUMBER=2/9", "GENRE=Folk" };
            byte[] comment = Concat(new byte[] { 3 }, Ascii("vorbis"), BitConverter.GetBytes(6), Ascii("vendor"), BitConverter.GetBytes(comments.Length),
                Concat(comments.Select(text => Concat(BitConverter.GetBytes(text.Length), Encoding.UTF8.GetBytes(text))).ToArray()), new byte[] { 1 });
            // Page two ends on lacing 255, so the comment packet only finishes on page three. Page
            // four comes after both headers and is skipped, but its granule 44100 × 65 sets the
            // length, 65 s or "1:05".
            string file = folder.Write("a.ogg", Concat(OggPage(0, new byte[] { 30 }, identification),
                OggPage(-1, new byte[] { 255 }, comment.Take(255).ToArray()),
                OggPage(0, new byte[] { (byte)(comment.Length - 255) }, comment.Skip(255).ToArray()),
                OggPage(44100 * 65, new byte[] { 4 }, new byte[4])));

            using (MediaStream stream = new MediaStream(file))
            {
                MediaFileInfo info = new Ogg(stream).Load();

                Assert.Equal(new object[] { "Song", "Singer", "Record", "2010", 2, "Folk", "1:05", Filetype.Audio },
                    new object[] { info.Title, info.Artist, info.Album, info.Year, info.TrackNumber, info.Genre, info.Length, info.Mediatype });
            }
        }

        [Fact]
        public void AsfAndOggReaders_ReturnNull_ForAFileOfAnotherFormat()
        {
            // A tag-only file starts with neither the ASF Header Object GUID nor "OggS".
            string file = folder.Write("a.mp3", Id3v1("Song", "Singer", "Record", "1999", "", 1));

            using (MediaStream stream = new MediaStream(file))
            {
                // Every Load seeks to the start first, so the three readers can share one stream
                // in any order.
                Assert.Null(new WMA(stream).Load());
                Assert.Null(new WMV(stream).Load());
                Assert.Null(new Ogg(stream).Load());
            }
        }
        #endregion

        #region Shell
        [Fact]
        public void GeneralShellVideo_ReadsTheDetailsOfAVideo()
        {
            // The sample file is read from the Data folder next to the test assembly.
            string file = Path.Combine(AppContext.BaseDirectory, "Data", "sample.mkv");

            using (MediaStream stream = new MediaStream(file))
            {
                MediaFileInfo info = new GeneralShellVideo(stream).Load(EnvironmentInfo.IsWindowsVistaOrHigher());

                // Length uses the h:mm:ss form and Dimensions the "width x height" form that the
                // Shell32 details give.
                Assert.Equal(new object[] { "Sample Movie", "Sam Director", "Drama", "2012", "0:00:02", "16 x 16", Filetype.Video },
                    new object[] { info.Title, info.Artist, info.Genre, info.Year, info.Length, info.Dimensions, info.Mediatype });
            }
        }

        [Fact]
        public void GeneralShellDocument_ReadsTheDetailsOfAPdf()
        {
            PdfDocumentBuilder builder = new PdfDocumentBuilder();
            builder.DocumentInformation.Title = "Book";
            builder.DocumentInformation.Author = "Writer";
            // Two pages, so the expected page count is "2", as a string.
            builder.AddPage(PageSize.A4);
            builder.AddPage(PageSize.A4);
            string file = folder.Write("a.pdf", builder.Build());

            using (MediaStream stream = new MediaStream(file))
            {
                MediaFileInfo info = new GeneralShellDocument(stream).Load(EnvironmentInfo.IsWindowsVistaOrHigher());

                Assert.Equal(new object[] { "Book", "Writer", "2", Filetype.Document }, new object[] { info.Title, info.Author, info.Pages, info.Mediatype });
            }
        }
        #endregion
    }
}
