/*
 * Tests for scanning a temporary folder of ID3v1-tagged MP3 files through MediaBrowser. The test
 * cases check grouping by artist and album, how subfolders and hidden folders are handled,
 * switching off a format, combining similar album names, cancelling, tri-state check propagation
 * and the filename switches in Helpers. The constructor writes four files, one of them under
 * ".hidden", and resets the static Helpers switches. Scan wires a BackgroundWorker whose progress
 * reports are stored in the shared progress list before MediaBrowser is built.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using MediaFileInfo.Enums;
using Xunit;
using static MediaFileInfo.Tests.TestData;

namespace MediaFileInfo.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test and disposes it afterwards, so each test gets its
    /// own folder and an empty progress list.
    /// </summary>
    public class ScanTests : System.IDisposable
    {
        private readonly TempFolder folder = new TempFolder();
        /// <summary>
        /// Receives the ProgressInfo of every ProgressChanged event raised during the scan, in the
        /// order they are raised.
        /// </summary>
        private readonly List<ProgressInfo> progress = new List<ProgressInfo>();

        public ScanTests()
        {
            folder.Write("a.mp3", Id3v1("One", "Band", "Album", "2001", "", 1));
            folder.Write(Path.Combine("sub", "b.mp3"), Id3v1("Two", "Band", "Album", "2001", "", 2));
            folder.Write(Path.Combine("sub", "c.mp3"), Id3v1("Three", "Other", "Album", "2001", "", 3));
            // This track appears only when hidden folders are allowed, which is the third
            // InlineData row.
            folder.Write(Path.Combine(".hidden", "d.mp3"), Id3v1("Four", "Band", "Album", "2001", "", 4));
            // These switches are static and the InjectFilename test changes them, so each test
            // starts with all three off.
            Helpers.isFilename = Helpers.isFullPath = Helpers.isSkipFile = false;
        }

        public void Dispose()
        {
            folder.Dispose();
        }

        private MediaBrowser Scan(bool isSubfolders, bool isNotHidden, bool isMusicScanAlbum, bool isCombineSimilar = false, MediaFileFormats formats = null,
            ProgressChangedEventHandler onProgress = null)
        {
            BackgroundWorker worker = new BackgroundWorker() { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            // This handler is attached first, so a report is recorded before onProgress runs on
            // it.
            worker.ProgressChanged += (sender, e) => progress.Add((ProgressInfo)e.UserState);
            // When onProgress is null, adding it leaves the delegate unchanged.
            worker.ProgressChanged += onProgress;

            // The tests read structure straight after construction, so the scan is expected to be
            // finished when the constructor returns.
            return new MediaBrowser(folder.Path, formats ?? new MediaFileFormats(), worker, isSubfolders, isCombineSimilar, false, isNotHidden, false, isMusicScanAlbum);
        }

        [Fact]
        public void Scan_GroupsTracksByArtistAndAlbum_AndReportsProgress()
        {
            MediaExchangeStructure structure = Scan(true, true, false).structure;

            // Without album scanning, the keys are artist and album joined with no separator. The
            // hidden "Four" file is left out.
            Assert.Equal(new[] { "BandAlbum", "OtherAlbum" }, structure.Music.Keys.OrderBy(key => key));
            Assert.Equal(new[] { "One", "Two" }, structure.Music["BandAlbum"].Tracks.Keys.OrderBy(key => key));
            Assert.Equal(new[] { "Music", "Movies", "Books" }, structure.Children.Select(item => item.Name));
            // With hidden folders skipped, three files are counted, and the last report is
            // expected to show 3 of 3.
            Assert.Equal(3, progress.Last().FileNumber);
            Assert.Equal(3, progress.Last().FileTotal);
        }

        [Theory]
        [InlineData(false, true, new[] { "One" })]
        [InlineData(true, true, new[] { "One", "Three", "Two" })]
        [InlineData(true, false, new[] { "Four", "One", "Three", "Two" })]
        public void Scan_ByAlbum_HonoursSubfoldersAndHiddenFolders(bool isSubfolders, bool isNotHidden, string[] titles)
        {
            MediaExchangeStructure structure = Scan(isSubfolders, isNotHidden, true).structure;

            Assert.Equal(new[] { "Album" }, structure.Music.Keys);
            Assert.Equal(titles, structure.Music["Album"].Tracks.Keys.OrderBy(key => key));
        }

        [Fact]
        public void Scan_SkipsAFormatThatIsSwitchedOff()
        {
            Assert.Empty(Scan(true, true, false, formats: new MediaFileFormats() { IsMP3 = false }).structure.Music);
        }

        [Fact]
        public void Scan_CombinesSimilarAlbumNames()
        {
            folder.Write("e.mp3", Id3v1("Five", "Band", "my album!", "2001", "", 5));
            folder.Write("f.mp3", Id3v1("Six", "Band", "My Album", "2001", "", 6));

            MediaExchangeStructure structure = Scan(false, true, true, isCombineSimilar: true).structure;

            // "my album!" and "My Album" are expected to share the key "myalbum", which has no
            // case, spaces or punctuation.
            Assert.Equal(new[] { "Five", "Six" }, structure.Music["myalbum"].Tracks.Keys.OrderBy(key => key));
        }

        [Fact]
        public void Scan_StopsOnCancel()
        {
            // Cancellation is requested on the first progress report, and the scan is expected to
            // stop with no music collected.
            MediaBrowser browser = Scan(true, true, false, onProgress: (sender, e) => ((BackgroundWorker)sender).CancelAsync());

            Assert.True(browser.isCancel);
            Assert.Empty(browser.structure.Music);
        }

        [Fact]
        public void CheckTree_CheckingANodeChecksAllUnderIt_AndDisagreeingChildrenMakeTheParentNull()
        {
            MediaExchangeStructure structure = Scan(true, true, false).structure;
            AbstractTreeItem music = structure.Children[0];
            AlbumInfo album = structure.Music["BandAlbum"];

            music.IsChecked = true;
            Assert.All(structure.Music.Values.SelectMany(item => item.Tracks.Values), track => Assert.True(track.IsChecked));

            album.Tracks["One"].IsChecked = false;
            // Unchecking one track is expected to turn its album, the Music node and the root to
            // null, while the sibling track stays true.
            Assert.Equal(new bool?[] { null, null, null, true }, new[] { album.IsChecked, music.IsChecked, structure.IsChecked, album.Tracks["Two"].IsChecked });

            album.Tracks["One"].IsChecked = true;
            Assert.Equal(new bool?[] { true, true }, new[] { album.IsChecked, music.IsChecked });
        }

        [Theory]
        [InlineData(true, false, false, "Some Song")]
        [InlineData(false, true, false, "FULL")]
        [InlineData(false, false, true, null)]
        [InlineData(false, false, false, null)]
        public void InjectFilename_FillsMissingNamesAsTheSwitchesSay(bool isFilename, bool isFullPath, bool isSkipFile, string expected)
        {
            string file = Path.Combine(folder.Path, "Some Song.pdf");
            Helpers.isFilename = isFilename;
            Helpers.isFullPath = isFullPath;
            Helpers.isSkipFile = isSkipFile;

            MediaFileInfo info = Helpers.InjectFilename(new MediaFileInfo() { Mediatype = Filetype.Document, Filename = file, Author = "Writer" });

            Assert.Equal(expected == "FULL" ? file : expected, info == null ? null : info.Title);
        }
    }
}
