/*
 * A check-box tree item keeps its checked state consistent in both directions. Setting a value
 * pushes a definite state down to every descendant, and each ancestor then recomputes its state
 * from its children. Initialize must run from the root first, since it is what links each child to
 * its _parent.
 */
using System.Collections.Generic;

namespace MediaFileInfo
{
    /// <summary>
    /// An item of the result tree with a check box: checking an item checks everything under it,
    /// and an item whose children disagree is neither checked nor unchecked (null).
    /// </summary>
    public abstract class AbstractTreeItem : IAbstractTreeItem
    {
        private bool? isChecked = false;

        public bool IsInitiallySelected { get; set; }
        public abstract string Name { get; }

        public AbstractTreeItem _parent { get; set; }
        public List<AbstractTreeItem> Children { get; set; }

        public bool? IsChecked
        {
            get { return isChecked; }
            set { SetIsChecked(value, true, true); }
        }

        /// <summary>
        /// A null value is stored but never pushed down, so an indeterminate item leaves its
        /// children as they are; children are updated with updateParent false, so the parent is
        /// re-verified once, after the whole subtree has changed.
        /// </summary>
        public void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            isChecked = value;

            if (updateChildren && value.HasValue && Children != null)
            {
                foreach (var child in Children)
                {
                    child.SetIsChecked(value, true, false);
                }
            }

            if (updateParent && _parent != null)
            {
                _parent.VerifyCheckState();
            }
        }

        /// <summary>
        /// Needs Children to be set; a child only reaches this through _parent, which Initialize
        /// sets only for items of a non-null Children list. For children true, true, false the
        /// result is null; for all true it is true.
        /// </summary>
        public void VerifyCheckState()
        {
            bool? state = null;

            for (int i = 0; i < Children.Count; i++)
            {
                if (i == 0)
                {
                    state = Children[i].IsChecked;
                }
                else if (state != Children[i].IsChecked)
                {
                    state = null;
                    break;
                }
            }

            // updateChildren is false so the derived state does not overwrite the children it came
            // from, and updateParent is true so the check climbs up to the root.
            SetIsChecked(state, false, true);
        }

        /// <summary>
        /// Leaves, whose Children is null, stop the recursion.
        /// </summary>
        public virtual void Initialize()
        {
            if (Children == null)
                return;

            foreach (var child in Children)
            {
                child._parent = this;
                child.Initialize();
            }
        }
    }
}
