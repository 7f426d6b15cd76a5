using System.Collections.Generic;

namespace MediaFileInfo
{
    /// <summary>
    /// A named node of the result tree, such as Music, Movies or Books.
    /// </summary>
    public class MediaTreeItem : AbstractTreeItem
    {
        private readonly string name;

        public override string Name
        {
            get { return name; }
        }

        public MediaTreeItem(string name, List<AbstractTreeItem> children)
        {
            this.name = name;
            Children = children;
        }
    }
}
