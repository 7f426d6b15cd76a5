/*
 * Reads a document's author, title and page count from the Windows Shell's detail columns for the
 * stream's folder, and labels the result as a document. The caller's isVista flag picks between
 * two sets of column indexes, because the two branches number the columns differently.
 */
using System;
using System.IO;
using MediaFileInfo.Enums;

namespace MediaFileInfo
{
	public class GeneralShellDocument
	{
		#region Fields
		private readonly MediaStream stream;
		#endregion
		public GeneralShellDocument(MediaStream stream)
		{
			this.stream = stream;
		}
        public MediaFileInfo Load(bool isVista)
        {
            MediaFileInfo info = new MediaFileInfo();

            string FileNameOnly;
            string pathNameOnly;


            // The stream name must contain a directory separator: otherwise LastIndexOf returns -1
            // and the folder Substring on the next line throws.
            FileNameOnly = stream.Name.Substring(stream.Name.LastIndexOf(Path.DirectorySeparatorChar) + 1);
            pathNameOnly = stream.Name.Substring(0, stream.Name.LastIndexOf(Path.DirectorySeparatorChar));

            Shell32.IShellDispatch4 shell = new Shell32.ShellClass();
            Shell32.Folder shellFolder = shell.NameSpace(pathNameOnly);
            Shell32.FolderItem shellFile = shellFolder.ParseName(FileNameOnly);

            // ParseName gives null when the folder has no such item; then author, title and pages
            // stay unset and only the file name and media type are filled.
            if (shellFile != null)
            {
                // These are central to the PDF meta data, pages and Author. 
                info.Author = shellFolder.GetDetailsOf(shellFile, isVista ? 20 : 9);
                info.Title = shellFolder.GetDetailsOf(shellFile, isVista ? 21 : 10);
                info.Pages = shellFolder.GetDetailsOf(shellFile, isVista ? 148 : 14);
                info.Filename = stream.Name;
            }
            info.Filename = stream.Name;
            info.Mediatype = Filetype.Document;
            shellFile = null;
            shellFolder = null;
            shell = null;
            return info;
        }
	}
}
