/*
 * Reads a video's artist, title, genre, length, year and dimensions from the Windows Shell's
 * detail columns for the stream's file. The isVista flag selects the column indexes, and the
 * result is labelled as video with the stream name as its file name.
 */
using System;
using System.IO;
using MediaFileInfo.Enums;

namespace MediaFileInfo
{
	public class GeneralShellVideo
	{
		#region Fields
		private readonly MediaStream stream;
		#endregion


		public GeneralShellVideo(MediaStream stream)
		{
			this.stream = stream;
		}
		public MediaFileInfo Load(bool isVista)
		{
			MediaFileInfo info = new MediaFileInfo();

			string FileNameOnly;
			string pathNameOnly;

			// The stream name must contain a directory separator; without one LastIndexOf returns
			// -1 and the folder Substring throws.
			FileNameOnly = stream.Name.Substring(stream.Name.LastIndexOf(Path.DirectorySeparatorChar) + 1);
			pathNameOnly = stream.Name.Substring(0, stream.Name.LastIndexOf(Path.DirectorySeparatorChar));

			Shell32.IShellDispatch4 shell = new Shell32.ShellClass();
			Shell32.Folder shellFolder = shell.NameSpace(pathNameOnly);
			Shell32.FolderItem shellFile = shellFolder.ParseName(FileNameOnly);

			// A null item from ParseName skips every shell column, so the returned info carries
			// only the media type and file name.
			if (shellFile != null)
			{
				// It seems that these are the fields of greatest priority
				info.Artist = shellFolder.GetDetailsOf(shellFile, isVista ? 13 : 16);
				info.Title = shellFolder.GetDetailsOf(shellFile, isVista ? 21 : 10);
				info.Genre = shellFolder.GetDetailsOf(shellFile, isVista ? 16 : 20);
				info.Length = shellFolder.GetDetailsOf(shellFile, isVista ? 27 : 21);
                info.Year = shellFolder.GetDetailsOf(shellFile, isVista ? 15 : 18);
                info.Dimensions = shellFolder.GetDetailsOf(shellFile, isVista ? 31 : 26);
            }
            info.Mediatype = Filetype.Video;
            info.Filename = stream.Name;
			shellFile = null;
			shellFolder = null;
			shell = null;

			return info;
		}	
	}
}
