/*
 * Holds scan results in four dictionaries and turns three of them into a checkable tree with
 * Music, Movies and Books branches. Software is allocated but never added to the tree. InitTrees
 * must run after the dictionaries are filled; it rebuilds every list from scratch on each call,
 * and until then the lists are null.
 */
using System.Collections.Generic;

namespace MediaFileInfo
{
    public class MediaExchangeStructure : AbstractTreeItem
    {
        public Dictionary<string, MediaFileInfo> Movies;
        public Dictionary<string, MediaFileInfo> Books;
        public Dictionary<string, MediaFileInfo> Software;
        public Dictionary<string, AlbumInfo> Music;

        public bool IsMovies { get; set; }
        public bool IsBooks { get; set; }
        public bool IsSoftware { get; set; }
        public bool IsMusic { get; set; }

        public List<AbstractTreeItem> movieList { get; set; }
        public List<AbstractTreeItem> musicList { get; set; }
        public List<AbstractTreeItem> bookList { get; set; }

        public override string Name
        {
            get { return "Results"; }
        }

        public void InitTrees()
        {
            // Branch order is Music, Movies, Books, and items within a branch follow the
            // dictionary's enumeration order.
            List<AbstractTreeItem> root = new List<AbstractTreeItem>();

            movieList = new List<AbstractTreeItem>();
            foreach (var movie in Movies.Values)
            {
                // MediaFileInfo and AlbumInfo values are added as tree items directly, so each one
                // becomes a leaf or node of its branch.
                movieList.Add(movie);
            }

            bookList = new List<AbstractTreeItem>();
            foreach (var book in Books.Values)
            {
                bookList.Add(book);
            }

            musicList = new List<AbstractTreeItem>();
            foreach (var music in Music.Values)
            {
                musicList.Add(music);
            }

            root.Add(new MediaTreeItem("Music", musicList));
            root.Add(new MediaTreeItem("Movies", movieList));
            root.Add(new MediaTreeItem("Books", bookList));
            Children = root;
            Initialize();
        }

        /// <summary>
        /// The dictionaries start empty so MediaBrowser can add to them directly; the lists stay
        /// null until InitTrees runs.
        /// </summary>
        public MediaExchangeStructure()
        {
            Movies = new Dictionary<string, MediaFileInfo>();
            Books = new Dictionary<string, MediaFileInfo>();
            Software = new Dictionary<string, MediaFileInfo>();
            Music = new Dictionary<string, AlbumInfo>();
        }
    }
}
