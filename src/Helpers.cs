/*
 * Shared static helpers: normalizing names for comparison, filling empty tag fields from the file
 * name, mapping three-letter ID3v2.2 frame IDs to four-letter ones, and choosing a text Encoding
 * for an ID3 encoding byte. The three public bool fields are process-wide and control what
 * InjectFilename substitutes, so they must be set before tags are read.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MediaFileInfo.Enums;

namespace MediaFileInfo
{
	/// <summary>
	/// A class full of methods that are used multiple times in the library.
	/// Methods of this class can be called without instantiation.
	/// </summary>
	public static class Helpers
	{
		/// <summary>
		/// ReplaceValue checks these in order: isSkipFile wins, then isFilename, then isFullPath;
		/// with all three false nothing is substituted.
		/// </summary>
		public static bool isFilename;
		public static bool isFullPath;
		public static bool isSkipFile;
		/// <summary>
		/// Combine similar Strings into one standard naming scheme.
		/// </summary>
		/// <param name="key">The <c>string</c> that is being formatted.</param>
		/// <returns>The name is formatted and combined.</returns>
		public static string CombineSimilar(string key)
		{
			// Trim characters that may at the end or start of a Title or Artist String
			key = key.ToLower();
			// Example: "  Hello World!" lowercases to "  hello world!", trims to "hello world",
			// then loses its inner space to become "helloworld".
			key = key.Trim(new char[] { '!', '.', '_', ' ', '?'});
			key = key.Replace(" ", "");

			return key;
		}

		private static string ReplaceValue(string filename)
		{
			if (isSkipFile)
                return null;
			
            // Example: for a path whose last segment is song.mp3, isFilename gives "song", with
            // folder and extension stripped, while isFullPath alone returns the whole path
            // unchanged.
            string extension = System.IO.Path.GetExtension(filename);
            string fileOnly = filename.Substring(filename.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
            fileOnly = fileOnly.Substring(0, fileOnly.Length - extension.Length);

			if (isFilename)
			{
				return fileOnly;
			}
			else if (isFullPath)
			{
				return filename;
			}
			else
				return null;
		}

		/// <summary>
		/// Fills null or empty fields from the file name for each media type, then returns null if
		/// a required field is still null, which happens when ReplaceValue returned null; other
		/// media types pass through unchanged.
		/// </summary>
		public static MediaFileInfo InjectFilename(MediaFileInfo info)
		{
			if (info == null)
				return null;

            switch (info.Mediatype)
            {
                case Filetype.Audio :
                    if (string.IsNullOrEmpty(info.Title))
                            info.Title = ReplaceValue(info.Filename);
                    if (string.IsNullOrEmpty(info.Artist))
                        info.Artist = ReplaceValue(info.Filename);
                    if (string.IsNullOrEmpty(info.Album))
                        info.Album = ReplaceValue(info.Filename);
                    // Album is filled but not required; a missing title or artist discards the
                    // whole result.
                    if ((info.Title == null) || (info.Artist == null))
                        return null;
                    break;
                case Filetype.Video :
                    if (string.IsNullOrEmpty(info.Title))
                        info.Title = ReplaceValue(info.Filename);
                    if (info.Title == null)
                        return null;
                    break;
                case Filetype.Document :
                    if (string.IsNullOrEmpty(info.Title))
                        info.Title = ReplaceValue(info.Filename);
                    if (string.IsNullOrEmpty(info.Author))
                        info.Author = ReplaceValue(info.Filename);
                    if ((info.Title == null) || (info.Author == null))
                        return null;
                    break;
            }
			return info;
		}

		public static string Get4LetterID3v2ID(string oldId)
		{
			// The frame map is built on first use, and IsAddable shares the same lazy setup.
			if (UsableFrameID == null)
				InitializeFrameDictionary();

			if (UsableFrameID.ContainsKey(oldId))
				return UsableFrameID[oldId];
			else
				return null;
		}

		public static bool IsAddable(string id)
		{
			if (UsableFrameID == null)
				InitializeFrameDictionary();

			// Matches against the four-letter values, so ReadFrames hands AddFrame only the frame
			// IDs that appear in this map.
			return UsableFrameID.ContainsValue(id);
		}

		static Dictionary<string, string> UsableFrameID = null;

		private static void InitializeFrameDictionary()
		{
			UsableFrameID = new Dictionary<string, string>();
			UsableFrameID.Add("PIC", "APIC");
			UsableFrameID.Add("TAL", "TALB");
			UsableFrameID.Add("TBP", "TBPM");
			UsableFrameID.Add("TCM", "TCOM");
			UsableFrameID.Add("__1", "TDRL");
			UsableFrameID.Add("TXT", "TEXT");
			UsableFrameID.Add("TT2", "TIT2");
			UsableFrameID.Add("TLA", "TLAN");
			UsableFrameID.Add("TLE", "TLEN");
			UsableFrameID.Add("TP1", "TPE1");
			UsableFrameID.Add("TP2", "TPE2");
			UsableFrameID.Add("TPB", "TPUB");
			UsableFrameID.Add("TRK", "TRCK");
			UsableFrameID.Add("TYE", "TYER");
		}

		/// <summary>
		/// Any encoding value other than the three named cases falls back to Latin-1.
		/// </summary>
		public static System.Text.Encoding GetEncoding(EncodingTypes TEncoding)
		{
			switch (TEncoding)
			{
				case (EncodingTypes.UTF_16):
				{
                    // System.Text.Encoding.Unicode supports UTF-16LE without a BOM and no reverse order marker
                    return System.Text.Encoding.Unicode;
				}
				case (EncodingTypes.UTF_16BE):
				{
					return System.Text.Encoding.GetEncoding("UTF-16BE");
				}
				case (EncodingTypes.UTF8):
				{
					return System.Text.Encoding.UTF8;
				}
				default:
				{
					// ID3v2's encoding 0 is ISO-8859-1; Encoding.Default is UTF-8 on .NET Core
					return System.Text.Encoding.Latin1;
				}
			}
		}
	}
}
