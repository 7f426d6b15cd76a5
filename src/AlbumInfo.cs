/*
 * An album node whose children are its tracks, rebuilt from the Tracks dictionary whenever
 * Initialize runs.
 */
using System.Collections.Generic;

namespace MediaFileInfo
{
    /// <summary>
    /// An album of the result tree; its tracks are its children.
    /// </summary>
    public class AlbumInfo : AbstractTreeItem
    {
        public string Album { get; set; }
        public string Artist { get; set; }
        public Dictionary<string, MediaFileInfo> Tracks { get; set; }

        public override string Name
        {
            get { return Album; }
        }

        public AlbumInfo()
        {
            Tracks = new Dictionary<string, MediaFileInfo>();
        }

        public override void Initialize()
        {
            // A snapshot of the tracks: tracks added later only join the tree after another
            // Initialize.
            Children = new List<AbstractTreeItem>(Tracks.Values);
            base.Initialize();
        }
    }
}
