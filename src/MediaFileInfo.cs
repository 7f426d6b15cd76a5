/*
 * Holds the details a reader finds for one file, as strings apart from the track number, media
 * type and picture bytes. In the result tree it is a leaf whose displayed name is its title.
 */
using MediaFileInfo.Enums;

namespace MediaFileInfo
{
    /// <summary>
    /// The details of one media file, as a reader returns them; a leaf of the result tree.
    /// </summary>
    public class MediaFileInfo : AbstractTreeItem
    {
        #region Fields
        public string Title { get; set; }
        public string Artist { get; set; }
        public string Album { get; set; }
        public string Year { get; set; }
        public string Comment { get; set; }
        public int TrackNumber { get; set; }
        public string Filename { get; set; }
        public Filetype Mediatype { get; set; }
        public string Composer { get; set; }
        public string Language { get; set; }
        public string Length { get; set; }
        public string Publisher { get; set; }
        public byte[] Picture { get; set; }
        public string Author { get; set; }
        public string Pages { get; set; }
        public string Genre { get; set; }
        public string Dimensions { get; set; }
        #endregion

        public override string Name
        {
            // Null when the reader found no title, so a tree shows no name for it.
            get { return Title; }
        }
    }
}
