/*
 * Walks a folder tree depth first and keeps files whose extension matches an enabled format. It
 * reads each file's metadata with a format-specific reader and stores the result in a
 * MediaExchangeStructure, keyed by album, title or author. The whole scan runs inside the
 * constructor (Browse, then InitTrees), so a new instance already holds finished or, after
 * cancellation, partial results. Progress goes to the BackgroundWorker as ProgressInfo(FileCursor,
 * FileCount, percentage). FileCount is a running total that grows as each directory is listed, so
 * it is not known up front. isMusicScanViaAlbum is static, so the most recent constructor call
 * sets it for every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.IO;
using MediaFileInfo.Enums;
using MediaFileInfo.FileFormats.Asf;
using MediaFileInfo.FileFormats.Ogg;

namespace MediaFileInfo
{
    public class MediaBrowser
    {
        bool IsSubfolders;
        bool IsCombineSimilar;
        /// <summary>
        /// When true, hidden subdirectories are skipped; only subdirectories are filtered, never
        /// files or the starting folder itself.
        /// </summary>
        bool isNotHidden;
        bool isNotSystem;

        MediaFileFormats Formats;
        public MediaExchangeStructure structure { get; set; }
        /// <summary>
        /// Running total of matching files in every directory listed so far; GetRelevantFiles adds
        /// to it one directory at a time.
        /// </summary>
        public int FileCount = 0;
        /// <summary>
        /// Counts only files that produced non-null info, so files that fail or match no reader are
        /// never counted and it can stay below FileCount.
        /// </summary>
        public int FileCursor = 0;
        /// <summary>
        /// Advanced only for the root's direct subfolders, to drive percentage.
        /// </summary>
        int DirectoryCursor = 0;

        /// <summary>
        /// Set when a pending cancellation is noticed; every level of Browse then returns at once.
        /// </summary>
        public bool isCancel = false;
        public static bool isMusicScanViaAlbum;

        /// <summary>
        /// Computed once per instance and passed to the shell-based readers.
        /// </summary>
        readonly bool IsWindowsVistaOrHigher = EnvironmentInfo.IsWindowsVistaOrHigher();

        public BackgroundWorker mediaWorker;
        /// <summary>
        /// Share of root subfolders finished; only root-level progress updates it, and deeper
        /// levels reuse the last value.
        /// </summary>
        double percentage;

        /// <summary>
        /// Runs synchronously, calling ReportProgress throughout, so the worker must have progress
        /// reporting enabled or ReportProgress throws.
        /// </summary>
        public MediaBrowser(string path, MediaFileFormats formats, BackgroundWorker worker, bool isSubfolders, bool isCombineSimilar, bool updateExisting, bool isNotHidden, bool isNotSystem, bool isMusicScanAlbum)
        {
            mediaWorker = worker;
            Formats = formats;

            this.isNotHidden = isNotHidden;
            this.isNotSystem = isNotSystem;
            IsSubfolders = isSubfolders;
            IsCombineSimilar = isCombineSimilar;
            MediaBrowser.isMusicScanViaAlbum = isMusicScanAlbum;

            structure = new MediaExchangeStructure();

            FileCount = 0;
            FileCursor = 0;
            Browse(path, true);
            // Runs even after cancellation, so partial results are still turned into a tree.
            structure.InitTrees();
        }

        /// <summary>
        /// Subfolders are visited before the folder's own files. isRootCall is true only for the
        /// top call, which alone advances directory progress.
        /// </summary>
        public void Browse(string path, bool isRootCall)
        {
            DirectoryInfo dir = new DirectoryInfo(path);

            if (IsSubfolders)
            {
                DirectoryInfo[] directories;

                try
                {
                    // If listing subfolders throws (for example, access denied), the outer catch
                    // skips the remaining subfolders, but this folder's files are still scanned.
                    directories = dir.GetDirectories();
                    // A subfolder passes each test when it lacks the attribute or that filter is
                    // off; for example, with isNotHidden true a Hidden folder is skipped.
                    foreach (DirectoryInfo subdir in directories)
                    {
                        // NoHidden && NoSystem
                        if (((subdir.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden || !isNotHidden) && 
                            ((subdir.Attributes & FileAttributes.System) != FileAttributes.System || !isNotSystem))
                        {
                            // Cancellation is checked before each subfolder so a deep walk stops
                            // quickly.
                            if (mediaWorker.CancellationPending)
                            {
                                isCancel = true;
                                return;
                            }

                            try
                            {
                                // Errors anywhere in a subtree are swallowed here so one bad
                                // folder does not stop its siblings.
                                Browse(subdir.FullName, false);
                            }
                            catch { }

                            if (isRootCall)
                            {
                                // Example: with 4 subdirectories, finishing the second gives 2 / 4
                                // * 100 = 50.
                                percentage = (double)(++DirectoryCursor) / directories.Count() * 100;
                                mediaWorker.ReportProgress(0, new ProgressInfo(FileCursor, FileCount, percentage));
                            }
                        }
                    }
                }
                catch { }
            }

            // Checked again between the subfolder walk and the file pass.
            if (mediaWorker.CancellationPending)
            {
                isCancel = true;
                return;
            }

            // Listing the files also raises FileCount and reports it.
            List<FileInfo> files = GetRelevantFiles(dir);

            foreach (var file in files)
            {
                if (mediaWorker.CancellationPending)
                {
                    isCancel = true;
                    return;
                }

                // Any exception while reading or storing a file drops that file silently.
                try
                {
                    MediaFileInfo info = null;

                    // The stream is disposed before InjectFilename and the storage step run.
                    using (MediaStream stream = new MediaStream(file.FullName))
                    {
                        #region Content reading

                        // Each branch runs only while info is still null, and extensions are
                        // compared in lower case, so the first reader that returns info wins; AVI,
                        // MP4 and MKV all use the same shell video reader.
                        if (info == null && Formats.IsMP3 &&
                            file.FullName.ToLower().EndsWith(".mp3"))
                        {
                            info = new Mp3(stream).ReadTag();
                        }

                        if (info == null && Formats.IsWMA &&
                            file.FullName.ToLower().EndsWith(".wma"))
                        {
                            info = new WMA(stream).Load();
                        }

                        if (info == null && Formats.IsAVI &&
                            file.FullName.ToLower().EndsWith(".avi"))
                        {
                            info = new GeneralShellVideo(stream).Load(IsWindowsVistaOrHigher);
                        }

                        if (info == null && Formats.IsMP4 &&
                            file.FullName.ToLower().EndsWith(".mp4"))
                        {
                            info = new GeneralShellVideo(stream).Load(IsWindowsVistaOrHigher);
                        }

                        if (info == null && Formats.IsMKV &&
                            file.FullName.ToLower().EndsWith(".mkv"))
                        {
                            info = new GeneralShellVideo(stream).Load(IsWindowsVistaOrHigher);
                        }

                        if (info == null && Formats.IsWMV &&
                            file.FullName.ToLower().EndsWith(".wmv"))
                        {
                            info = new WMV(stream).Load();
                        }

                        if (info == null && Formats.IsOGG &&
                            file.FullName.ToLower().EndsWith(".ogg"))
                        {
                            info = new Ogg(stream).Load();
                        }

                        // Both .doc and .docx, like .pdf below, go through the shell document
                        // reader.
                        if (info == null && Formats.IsDOC)
                        {
                            if (file.FullName.ToLower().EndsWith(".doc") ||
                                file.FullName.ToLower().EndsWith(".docx"))
                                info = new GeneralShellDocument(stream).Load(IsWindowsVistaOrHigher);
                        }

                        if (info == null && Formats.IsPDF &&
                            file.FullName.ToLower().EndsWith(".pdf"))
                        {
                            info = new GeneralShellDocument(stream).Load(IsWindowsVistaOrHigher);
                        }

                        #endregion
                    }

                    // Called before the null check, so it receives null when no reader matched or
                    // a reader returned null.
                    info = Helpers.InjectFilename(info);

                    if (info != null)
                    {
                        // Files in the root folder come after all its subfolders, so they report
                        // 100; deeper files report the last root-level percentage.
                        mediaWorker.ReportProgress(0, new ProgressInfo(++FileCursor, FileCount, isRootCall ? 100d : percentage));

                        // Only Audio, Video and Document are stored; any other Mediatype, such as
                        // Software, is read but discarded.
                        if (info.Mediatype == Filetype.Audio)
                        {
                            #region Music

                            AddToAudio(info);

                            #endregion
                        }
                        else if (info.Mediatype == Filetype.Video)
                        {
                            #region Video

                            AddToVideo(info);

                            #endregion
                        }
                        else if (info.Mediatype == Filetype.Document)
                        {
                            #region Books

                            AddToBook(info);

                            #endregion
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// The key is the album alone in album mode; otherwise artist and album are joined with no
        /// separator, so "A" and "lbum" gives "Album". Format turns null parts into empty text, so
        /// only album mode can produce a null key.
        /// </summary>
        private void AddToAudio(MediaFileInfo info)
        {
            string AudioKeyName = MediaBrowser.isMusicScanViaAlbum ? info.Album : string.Format("{0}{1}", info.Artist, info.Album);
            // In album mode, a track with no Album is not stored.
            if (AudioKeyName == null) return;

            if (IsCombineSimilar)
            {
                // Normalizing the key lets albums whose names differ only slightly merge into one
                // entry.
                AudioKeyName = Helpers.CombineSimilar(AudioKeyName);
            }

            if (structure.Music.ContainsKey(AudioKeyName))
            {
                Dictionary<string, MediaFileInfo> songs = structure.Music[AudioKeyName].Tracks;
                // Tracks are keyed by title: the first file with a title is kept, and later
                // duplicates or untitled tracks are ignored.
                if (info.Title != null && !songs.ContainsKey(info.Title))
                {
                    structure.Music[AudioKeyName].Tracks.Add(info.Title, info);
                }
            }
            else
            {
                AlbumInfo newAlbum = new AlbumInfo();
                newAlbum.Album = info.Album;
                // A new album takes its Album and Artist from the first track seen for that key.
                newAlbum.Artist = info.Artist;

                // A null Title makes Dictionary.Add throw before the album is stored; the catch in
                // Browse then drops the file, after FileCursor has already counted it.
                newAlbum.Tracks.Add(info.Title, info);

                structure.Music.Add(AudioKeyName, newAlbum);
            }
        }

        /// <summary>
        /// Movies are keyed by title, normalized when combining is on; the first file with a given
        /// key is kept and later ones are ignored.
        /// </summary>
        private void AddToVideo(MediaFileInfo info)
        {
            string VideoKeyName = info.Title;

            if (IsCombineSimilar)
            {
                VideoKeyName = Helpers.CombineSimilar(VideoKeyName);
            }

            if (!structure.Movies.ContainsKey(VideoKeyName))
            {
                structure.Movies.Add(VideoKeyName, info);
            }
        }
        
        private void AddToBook(MediaFileInfo info)
        {
            // Author and title are joined with no separator and null parts become empty, so books
            // with neither author nor title share one key and only the first is kept.
            string BookKeyName = string.Format("{0}{1}", info.Author, info.Title);

            if (IsCombineSimilar)
            {
                BookKeyName = Helpers.CombineSimilar(BookKeyName);
            }

            if (!structure.Books.ContainsKey(BookKeyName))
            {
                structure.Books.Add(BookKeyName, info);
            }
        }

        /// <summary>
        /// Returns the files grouped by format in a fixed order (mp3, avi, mkv, ogg, mp4, wma, wmv,
        /// pdf, doc), not in directory order, and adds their count to FileCount.
        /// </summary>
        private List<FileInfo> GetRelevantFiles(DirectoryInfo dir)
        {
            List<FileInfo> relevantFiles = new List<FileInfo>();
            FileInfo[] files = null;
            
            try
            {
                // Only IOException yields an empty list; other exceptions, such as
                // UnauthorizedAccessException, leave this method and reach whatever catch
                // surrounds the caller.
                files = dir.GetFiles();
            }
            catch (IOException)
            {
                return relevantFiles;
            }

            #region Content parsing

            if (Formats.IsMP3)
            {
                // Lower-casing makes the match case-insensitive; because the extensions are
                // distinct (".doc" does not match ".docx"), no file is added twice.
                var mp3Files = files.Where(entry => entry.Name.ToLower().EndsWith(".mp3"));
                relevantFiles = relevantFiles.Concat(mp3Files).ToList();
            }

            if (Formats.IsAVI)
            {
                var aviFiles = files.Where(entry => entry.Name.ToLower().EndsWith(".avi"));
                relevantFiles = relevantFiles.Concat(aviFiles).ToList();
            }

            if (Formats.IsMKV)
            {
                var mkvFiles = files.Where(entry => entry.Name.ToLower().EndsWith(".mkv"));
                relevantFiles = relevantFiles.Concat(mkvFiles).ToList();
            }

            if (Formats.IsOGG)
            {
                var oggFiles = files.Where(entry => entry.Name.ToLower().EndsWith(".ogg"));
                relevantFiles = relevantFiles.Concat(oggFiles).ToList();
            }

            if (Formats.IsMP4)
            {
                var mp4Files = files.Where(entry => entry.Name.ToLower().EndsWith(".mp4"));
                relevantFiles = relevantFiles.Concat(mp4Files).ToList();
            }

            if (Formats.IsWMA)
            {
                var wmaFiles = files.Where(entry => entry.Name.ToLower().EndsWith(".wma"));
                relevantFiles = relevantFiles.Concat(wmaFiles).ToList();
            }

            if (Formats.IsWMV)
            {
                var wmvFiles = files.Where(entry => entry.Name.ToLower().EndsWith(".wmv"));
                relevantFiles = relevantFiles.Concat(wmvFiles).ToList();
            }

            if (Formats.IsPDF)
            {
                var pdfFiles = files.Where(entry => entry.Name.ToLower().EndsWith(".pdf"));
                relevantFiles = relevantFiles.Concat(pdfFiles).ToList();
            }

            if (Formats.IsDOC)
            {
                var docFiles = files.Where(entry => entry.Name.ToLower().EndsWith(".doc") ||
                                                    entry.Name.ToLower().EndsWith(".docx"));
                relevantFiles = relevantFiles.Concat(docFiles).ToList();
            }

            #endregion Content parsing

            // Example: folders with 3 and then 5 matches move FileCount from 3 to 8.
            FileCount += relevantFiles.Count;
            mediaWorker.ReportProgress(0, new ProgressInfo(FileCursor, FileCount, percentage));
            
            return relevantFiles;
        }
    }
}
