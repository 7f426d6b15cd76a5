/*
 * Contract for a node in a checkable tree with parent and child links and a three-state IsChecked;
 * SetIsChecked's two flags choose whether a change spreads down, up, or both.
 */
using System.Collections.Generic;

namespace MediaFileInfo
{
    public interface IAbstractTreeItem
    {
        bool IsInitiallySelected { get; set; }
        string Name { get; }

        AbstractTreeItem _parent { get; set; }
        List<AbstractTreeItem> Children { get; set; }

        bool? IsChecked { get; set; }

        void SetIsChecked(bool? value, bool updateChildren, bool updateParent);
        void VerifyCheckState();

        void Initialize();
    }
}
