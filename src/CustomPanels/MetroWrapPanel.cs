/*
 * Lays out every item of the list at once, with no virtualization. MeasureOverride walks the items
 * in order and fills groups and rects with one rectangle per item; ArrangeOverride then places
 * child i in rects[i], so measure must run before arrange and children must stay in item order. A
 * ListBoxItem in the list starts a new group, and any other item becomes a tile of the current
 * group.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace WPFExplorer.CustomPanels
{
    /// <summary>
    /// Lays the list out sideways in groups: each group's header at posXstart, its tiles under it
    /// in columns of itemsPerColumn, and the next group after the last column. It realizes every
    /// container itself and gives file and folder containers their view models.
    /// </summary>
    public class MetroWrapPanel : AnimatedPanel
    {
        /// <summary>
        /// The tiles of one group, counted from the header and placed from its left edge.
        /// </summary>
        public class Group
        {
            // The header's index in the list; the group's items follow it.
            public int startIndex;
            /// <summary>
            /// Counts the group's tiles as they are placed; groupEnd turns it into a column count.
            /// </summary>
            public int itemsCount;
            public int posXstart;
        }

        const int headerHeight = 50;
        const int groupSpace = 40;

        public List<Group> groups = new List<Group>();
        /// <summary>
        /// At least 1, even when the height cannot fit a header and one tile.
        /// </summary>
        public int itemsPerColumn = 1;
        /// <summary>
        /// One rectangle per item, in item order, so index i serves both the item and its child.
        /// </summary>
        List<Rect> rects = new List<Rect>();
        // Tells the tile size of the current folder style.
        static readonly FileViewModel tileSize = new FileViewModel();

        protected override Size MeasureOverride(Size availableSize)
        {
            // 4 px keep tiles apart.
            itemWidth = tileSize.vWidth + 4;
            itemHeight = tileSize.vHeight + 4;
            // With 700 px of height, a 50 px header and a 154 px tile, (700 - 50) / 154 gives 4
            // rows per column.
            itemsPerColumn = Math.Max(1, (int)((availableSize.Height - headerHeight) / itemHeight));

            UIElementCollection children = InternalChildren;
            IItemContainerGenerator generator = ItemContainerGenerator;
            ItemsControl owner = ItemsControl.GetItemsOwner(this);
            groups = new List<Group>();
            rects = new List<Rect>();
            int x = 0;
            Group group = null;
            // Generation starts at index 0 and may reuse containers that already exist; containers
            // not yet realized are created on the way.
            using (generator.StartAt(generator.GeneratorPositionFromIndex(0), GeneratorDirection.Forward, true))
            {
                for (int i = 0; i < owner.Items.Count; i++)
                {
                    bool newlyRealized;
                    UIElement child = (UIElement)generator.GenerateNext(out newlyRealized);
                    if (newlyRealized)
                    {
                        // The new container goes in at its item's index, which keeps children
                        // paired with rects by index.
                        if (i < children.Count) InsertInternalChild(i, child);
                        else AddInternalChild(child);
                        // Preparing comes first, so the view model set next replaces the raw item
                        // as the content instead of being overwritten by it.
                        generator.PrepareItemContainer(child);
                        setViewModel(child as ContentControl, owner.Items[i]);
                    }

                    // Each header starts a group one groupSpace past the end of the previous
                    // group.
                    if (owner.Items[i] is ListBoxItem)
                    {
                        if (group != null) x = groupEnd(group) + groupSpace;
                        group = new Group();
                        group.startIndex = i;
                        group.posXstart = x;
                        groups.Add(group);
                        rects.Add(new Rect(x, 0, itemWidth, headerHeight));
                    }
                    else
                    {
                        // The post-increment numbers a group's tiles 0, 1, 2 and so on; before any
                        // header the list index is used. With 4 per column, tile 5 lands in column
                        // 1, row 1.
                        int k = group == null ? i : group.itemsCount++;
                        int left = (group == null ? 0 : group.posXstart) + k / itemsPerColumn * itemWidth;
                        rects.Add(new Rect(left, headerHeight + k % itemsPerColumn * itemHeight, itemWidth - 4, itemHeight - 4));
                    }
                    child.Measure(rects[i].Size);
                }
            }

            double width = 0;
            foreach (Rect r in rects) width = Math.Max(width, r.Right);
            return new Size(width, double.IsInfinity(availableSize.Height) ? headerHeight + itemsPerColumn * itemHeight : availableSize.Height);
        }

        int groupEnd(Group group)
        {
            // Rounds up: 9 tiles at 4 per column give 3 columns; a header with no tiles still
            // takes one column.
            int columns = (group.itemsCount + itemsPerColumn - 1) / itemsPerColumn;
            return group.posXstart + Math.Max(1, columns) * itemWidth;
        }

        static void setViewModel(ContentControl container, object item)
        {
            if (item is FSFile)
            {
                FileViewModel vm = new FileViewModel();
                vm.FsFile = item as FSFile;
                container.DataContext = container.Content = vm;
            }
            else if (item is FSFolder)
            {
                FolderViewModel vm = new FolderViewModel();
                vm.Fsfolder = item as FSFolder;
                container.DataContext = container.Content = vm;
            }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Stops at the shorter of the two lists.
            for (int i = 0; i < InternalChildren.Count && i < rects.Count; i++)
                AnimatedArrange(InternalChildren[i], rects[i]);
            return base.ArrangeOverride(finalSize);
        }
    }
}
