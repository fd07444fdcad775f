using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using WPFExplorer.CustomPanels;
using System.Windows.Media;

namespace WPFExplorer
{
    /// <summary>
    /// List box whose arrow keys move the selection through the column groups laid out by a
    /// MetroWrapPanel instead of the default item-by-item movement.
    /// </summary>
    class MetroListBox : ListBox
    {
        private ScrollViewer _scrollviewer = null;
        private MetroWrapPanel _panel = null;

        public enum Direction
        {
            Right = 0,
            Left = 1,
            Top = 2,
            Bottom = 3
        }

        public MetroListBox()
        {
            
        }

        
        #region UI Events

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (SendKey(e))
                e.Handled = true;
            else
                base.OnKeyDown(e);
        }

        /// <summary>
        /// Returns true only for the four arrow keys, so every other key still reaches the base
        /// ListBox handling.
        /// </summary>
        public bool SendKey(KeyEventArgs e)
        {
            if (e.Key == Key.Down)
                MoveCurrentTo(Direction.Bottom);
            else if (e.Key == Key.Up)
                MoveCurrentTo(Direction.Top);
            else if (e.Key == Key.Right)
                MoveCurrentTo(Direction.Right);
            else if (e.Key == Key.Left)
                MoveCurrentTo(Direction.Left);
            else
                return false;

            return true;
        }

        #endregion

        #region Panel manipulation

        /// <summary>
        /// Cached on first read; the first visual child is expected to be the ScrollViewer, and the
        /// result is null if the template is not applied yet.
        /// </summary>
        public ScrollViewer scrollViewer {
            get {
                //get if it is null
                if (_scrollviewer == null)
                {
                    //load and get the first children, a scroll view
                    _scrollviewer = VisualTreeHelper.GetChild(this, 0) as ScrollViewer;
                }
                return _scrollviewer;
            }
        }

        //recursive child finding
        private MetroWrapPanel GetChildPanel(DependencyObject v)
        {
            MetroWrapPanel res = null;

            //loop
            for (int i = 0, max = VisualTreeHelper.GetChildrenCount(v); i < max; i++)
            {
                //child
                DependencyObject child = VisualTreeHelper.GetChild(v, i);

                //found
                if (child is MetroWrapPanel)
                {
                    res = child as MetroWrapPanel;
                    break;
                }

                //try again
                child = GetChildPanel(child);
                if (child is MetroWrapPanel)
                {
                    res = child as MetroWrapPanel;
                    break;
                }
            }

            return res;
        }

        /// <summary>
        /// Cached after the first successful search; while the search returns null it is repeated
        /// on every read.
        /// </summary>
        public MetroWrapPanel panel {
            get {
                if (_panel == null)
                {
                    _panel = GetChildPanel(this);
                }
                return _panel;
            }
        }

        //method to scroll to an item
        public void ScrollToItem(int i)
        {
            try
            { 
                //get the groups
                MetroWrapPanel.Group group = null;
                foreach (MetroWrapPanel.Group g in panel.groups)
                {
                    //check if it is inside this group
                    if (g.startIndex < i && i <= g.startIndex + g.itemsCount)
                    {
                        group = g;
                        break;
                    }
                }

                //calculate current visible portion and reference calculation of new index
                i = i - (group.startIndex + 1);

                //get how many items per column
                int IPC = panel.itemsPerColumn;

                //bold asumption it is not divisible by 0
                int IW = panel.itemWidth;

                //current part of the panel we are in...
                double pX = scrollViewer.HorizontalOffset - group.posXstart;

                //useful window variables
                int PW = (int)this.ActualWidth;
                // The first fully visible column rounds up. For example, with pX=250 and IW=100
                // this gives 3.
                int startingCut = (int)((pX / IW) + ((pX % IW) > 0 ? 1 : 0));
                int startingIndex = startingCut * IPC;
                // The last fully visible column rounds down. For example, with pX=250, PW=800 and
                // IW=100 this gives (1050/100)-1 = 9.
                int endingCut = (int)((pX + PW) / IW)-1;
                int newIndex = i / IPC;
                int newPosition = newIndex * IW;

                //definition of new offset
                int absOffset = 0;

                // If the target is left of the view, it is aligned to the left edge. If it is
                // right of the view, it is aligned to the right edge. Otherwise it is already
                // visible and nothing scrolls.
                if (newIndex < startingCut)
                {
                    absOffset = group.posXstart + newPosition;
                } else if (newIndex > endingCut) {
                    absOffset = group.posXstart + newPosition - (PW - IW);
                } else {
                    return;
                }

                //do the scrolling
                scrollViewer.ScrollToHorizontalOffset(absOffset);
            }
            catch (Exception) { 
                
            }
        }

        #endregion

        #region UI Calls

        //method to move selection
        public void MoveCurrentTo(Direction direction)
        {
            try
            {
                //trace
                int cIndex = this.SelectedIndex;
                //adm
                int itemsPerCol = panel.itemsPerColumn;

                //list of items
                List<MetroWrapPanel.Group> groups = panel.groups;

                //groups
                MetroWrapPanel.Group currentGroup = null;
                MetroWrapPanel.Group nextGroup = null;
                MetroWrapPanel.Group previousGroup = null;

                //get the metrogroup we are currently in.
                int gindex = 0;
                foreach (MetroWrapPanel.Group group in groups)
                {
                    // The bounds include startIndex, so a selected group header counts as part of
                    // that group. If nothing matches, currentGroup stays null.
                    if (cIndex >= group.startIndex && cIndex <= group.startIndex + group.itemsCount)
                    {
                        currentGroup = group;
                        break;
                    }
                    gindex++;
                }


                if (direction == Direction.Top || direction == Direction.Bottom)
                {
                    //move using index
                    if (direction == Direction.Top)
                    {
                        // With nothing selected, Up does nothing; from index 0 the decrement goes
                        // to -1 and the indexer throws, and the throw is swallowed.
                        if (cIndex == -1) return;

                        cIndex--;

                        //if separator, move more
                        if (this.Items[cIndex] is Separator) cIndex--;
                    }
                    else
                    {
                        if (cIndex == this.Items.Count-1) return;

                        cIndex++;

                        //if separator, move more
                        if (this.Items[cIndex] is Separator) cIndex++;
                    }
                }
                else //move in 2D
                {
                    //just set the gindex
                    if (cIndex == -1)
                    {
                        // With nothing selected, Left or Right selects index 1, the first item
                        // after the first header.
                        cIndex = 1;
                    }
                    else
                    {
                        //get the next and previous groups
                        gindex++;
                        if (gindex < groups.Count) nextGroup = groups[gindex];
                        gindex -= 2;
                        if (gindex >= 0) previousGroup = groups[gindex];


                        //solve for x,y
                        int rX = cIndex - (currentGroup.startIndex + 1);

                        //parse x,y
                        int x = rX / itemsPerCol;
                        int y = rX % itemsPerCol;
                        
                        //column count for this group
                        int columns = (int)Math.Ceiling((double)currentGroup.itemsCount / itemsPerCol);

                        //process movement
                        if (direction == Direction.Right)
                        {
                            if (x >= columns-1)
                            {
                                if (nextGroup == null) return;

                                currentGroup = nextGroup;
                                x = 0;
                                columns = (int)Math.Ceiling((double)currentGroup.itemsCount / itemsPerCol);
                                // If the next group has a single column, the row is clamped so it
                                // does not point past the last item of that group.
                                if (columns == 1) y = Math.Min(y, (currentGroup.itemsCount-1) % itemsPerCol);
                            }
                            else { x++; }
                        }
                        else
                        {
                            if (x == 0)
                            {
                                if (previousGroup == null) return;

                                currentGroup = previousGroup;
                                columns = (int)Math.Ceiling((double)currentGroup.itemsCount / itemsPerCol);
                                x = columns - 1;
                                y = Math.Min(y, (currentGroup.itemsCount - 1) % itemsPerCol);
                            }
                            else { x--; }
                        }

                        //get new Index
                        int newIndex = (x * itemsPerCol) + y + 1;

                        //validate and trim
                        if (newIndex < 1)
                            return;
                        else if (newIndex >= currentGroup.itemsCount)
                            newIndex = currentGroup.itemsCount;

                        //set new index
                        cIndex = newIndex + currentGroup.startIndex;
                    }
                }
                //normal shenania
                if (cIndex == -1) return;

                //scroll to item
                ScrollToItem(cIndex);

                //hack, do not select list box items directly
                if (this.Items[cIndex] is ListBoxItem) return;

                //set the selected index
                this.SelectedIndex = cIndex;
            }
            catch (Exception) {
                //move did not succeed :/
            }
        }

        #endregion
    }
}
