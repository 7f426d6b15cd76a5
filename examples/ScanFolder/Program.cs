/*
 * Takes one folder path, scans it with MediaBrowser inside a BackgroundWorker's DoWork, prints
 * each progress report, then prints the Music, Movies and Books found. Main blocks on a
 * ManualResetEventSlim until RunWorkerCompleted has stored any error, so the listing only starts
 * after the scan has finished. A shared lock keeps progress lines and the listing from
 * interleaving, because in a console program both worker events run on pool threads, not on the
 * main thread. Exit code 1 means bad usage or a failed scan, and 0 means success.
 */
using System;
using System.ComponentModel;
using System.Threading;
using MediaFileInfo;

namespace ScanFolder
{
    /// <summary>
    /// Scans a folder as a caller does: MediaBrowser runs in a BackgroundWorker's DoWork.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exactly one argument, the folder, is accepted; anything else prints the usage and
            // exits with 1 before any scanning starts.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: ScanFolder <folder>");
                return 1;
            }

            MediaFileFormats formats = new MediaFileFormats();
            // A static flag read by the readers, so it has to be set before the worker starts;
            // with it set, a file without tags takes its title from the file name.
            Helpers.isFilename = true;

            // WorkerReportsProgress must be true, or BackgroundWorker.ReportProgress throws
            // InvalidOperationException.
            BackgroundWorker worker = new BackgroundWorker() { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            // Assigned on the worker thread and only read after done.Wait(), which orders the
            // write before the read; it stays null if the constructor throws.
            MediaBrowser browser = null;
            Exception error = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            object consoleLock = new object();

            // The whole scan happens inside the MediaBrowser constructor, which gets the worker so
            // it can report progress on it.
            worker.DoWork += (sender, e) =>
                browser = new MediaBrowser(args[0], formats, worker, true, false, false, true, true, false);
            worker.ProgressChanged += (sender, e) =>
            {
                ProgressInfo progress = (ProgressInfo)e.UserState;
                // ProgressChanged can fire on a pool thread while the main thread prints, so each
                // line is written under the shared lock.
                lock (consoleLock)
                    Console.WriteLine("progress: file {0} of {1}, {2:0}%", progress.FileNumber, progress.FileTotal, progress.Percentage);
            };
            worker.RunWorkerCompleted += (sender, e) =>
            {
                // e.Error holds any exception thrown in DoWork; it has to be copied out before
                // done.Set() releases Main.
                error = e.Error;
                done.Set();
            };
            worker.RunWorkerAsync();
            // Blocks Main until RunWorkerCompleted has run, so browser and error are final from
            // here on.
            done.Wait();

            // A late progress report can still be running on another thread, so the whole listing
            // is printed under the same lock.
            lock (consoleLock)
            {
                // If DoWork threw, browser was never assigned, so the listing is skipped.
                if (error != null)
                {
                    Console.Error.WriteLine(error.Message);
                    return 1;
                }

                Console.WriteLine("Music");
                foreach (AlbumInfo album in browser.structure.Music.Values)
                {
                    Console.WriteLine("  {0} - {1}", album.Album, album.Artist);
                    // A track with no picture is printed as 0 bytes instead of dereferencing a
                    // null Picture.
                    foreach (var track in album.Tracks.Values)
                        Console.WriteLine("    {0}. {1} | {2} | {3} | {4} | {5} | composer {6} | language {7} | publisher {8} | comment {9} | picture {10} bytes",
                            track.TrackNumber, track.Title, track.Artist, track.Year, track.Genre, track.Length, track.Composer,
                            track.Language, track.Publisher, track.Comment, track.Picture == null ? 0 : track.Picture.Length);
                }

                Console.WriteLine("Movies");
                foreach (var movie in browser.structure.Movies.Values)
                    Console.WriteLine("  {0} | {1} | {2} | {3} | {4} | {5}", movie.Title, movie.Artist, movie.Genre, movie.Length, movie.Year, movie.Dimensions);

                Console.WriteLine("Books");
                foreach (var book in browser.structure.Books.Values)
                    Console.WriteLine("  {0} | {1} | {2} pages", book.Title, book.Author, book.Pages);
            }
            // Reached only after a scan with no error.
            return 0;
        }
    }
}
