// Stand-in for Windows' Shell32 COM library (IShellDispatch4, ShellClass, Folder, FolderItem),
// which is not on this machine. It keeps only what GeneralShellVideo and GeneralShellDocument call,
// and answers the detail columns they read (the numbers Windows uses before Vista) by handing on to
// TagLibSharp (AVI, MP4, MKV), PdfPig (PDF) and NPOI (DOC, DOCX).
using System.Collections.Generic;
using System.IO;
using NPOI;
using NPOI.HPSF;
using NPOI.OpenXml4Net.OPC;
using NPOI.POIFS.FileSystem;
using UglyToad.PdfPig;

namespace Shell32
{
    public interface IShellDispatch4
    {
        Folder NameSpace(string path);
    }

    public class ShellClass : IShellDispatch4
    {
        /// <summary>
        /// Returns a Folder even for a path that does not exist, whereas Windows' NameSpace returns
        /// null for a folder it cannot open.
        /// </summary>
        public Folder NameSpace(string path)
        {
            return new Folder(path);
        }
    }

    public class FolderItem
    {
        public string Path { get; private set; }

        public FolderItem(string path)
        {
            Path = path;
        }
    }

    public class Folder
    {
        #region Columns
        const int Author = 9;
        const int Title = 10;
        const int Pages = 14;
        const int Artist = 16;
        const int Year = 18;
        const int Genre = 20;
        const int Length = 21;
        const int Dimensions = 26;
        #endregion

        private readonly string path;
        private readonly Dictionary<string, Dictionary<int, string>> details = new Dictionary<string, Dictionary<int, string>>();

        public Folder(string path)
        {
            this.path = path;
        }

        public FolderItem ParseName(string name)
        {
            string file = System.IO.Path.Combine(path, name);
            // Only files give an item here, while Windows' ParseName also returns items for
            // subfolders.
            return File.Exists(file) ? new FolderItem(file) : null;
        }

        /// <summary>
        /// A null item throws here, whereas Windows returns the column's header name for a null
        /// item.
        /// </summary>
        public string GetDetailsOf(FolderItem item, int column)
        {
            if (!details.ContainsKey(item.Path))
                details[item.Path] = ReadDetails(item.Path);

            string value;
            return details[item.Path].TryGetValue(column, out value) && value != null ? value : string.Empty;
        }

        private static Dictionary<int, string> ReadDetails(string file)
        {
            switch (System.IO.Path.GetExtension(file).ToLowerInvariant())
            {
                case ".pdf":
                    using (PdfDocument document = PdfDocument.Open(file))
                    {
                        return Document(document.Information.Title, document.Information.Author, document.NumberOfPages);
                    }
                case ".doc":
                    using (FileStream stream = File.OpenRead(file))
                    {
                        SummaryInformation summary = new HPSFPropertiesOnlyDocument(new POIFSFileSystem(stream)).SummaryInformation;
                        return Document(summary.Title, summary.Author, summary.PageCount);
                    }
                case ".docx":
                    OPCPackage package = OPCPackage.Open(file, PackageAccess.READ);
                    try
                    {
                        POIXMLProperties properties = new POIXMLProperties(package);
                        return Document(properties.CoreProperties.Title, properties.CoreProperties.Creator,
                            properties.ExtendedProperties.GetUnderlyingProperties().Pages);
                    }
                    finally
                    {
                        package.Revert();
                    }
                default:
                    using (TagLib.File video = TagLib.File.Create(file))
                    {
                        // TagLib reads an AVI's IART as album artist, and a Matroska file's ARTIST and DATE under their own names only
                        TagLib.Matroska.Tag matroska = video.GetTag(TagLib.TagTypes.Matroska) as TagLib.Matroska.Tag;
                        return new Dictionary<int, string>
                        {
                            { Title, video.Tag.Title },
                            { Artist, video.Tag.FirstPerformer ?? video.Tag.FirstAlbumArtist ?? MatroskaValue(matroska, "ARTIST") },
                            { Genre, video.Tag.FirstGenre },
                            { Year, video.Tag.Year == 0 ? MatroskaValue(matroska, "DATE") : video.Tag.Year.ToString() },
                            { Length, video.Properties.Duration.ToString(@"h\:mm\:ss") },
                            { Dimensions, string.Format("{0} x {1}", video.Properties.VideoWidth, video.Properties.VideoHeight) }
                        };
                    }
            }
        }

        private static string MatroskaValue(TagLib.Matroska.Tag tag, string name)
        {
            string[] values = tag == null ? null : tag.Get(name, null, true);
            return values == null || values.Length == 0 ? null : values[0];
        }

        private static Dictionary<int, string> Document(string title, string author, int pages)
        {
            return new Dictionary<int, string>
            {
                { Title, title },
                { Author, author },
                { Pages, pages == 0 ? null : pages.ToString() }
            };
        }
    }
}
