/*
 * Handles the events of each tab's virtual list view. Rows are served from the view's
 * _mItemsCache, and every cell is painted by hand from the ItemProperties kept in the row's Tag.
 * Actions on rows (selection, bookmarks, comments, tooltips, dragging, column changes) write to
 * the tab's properties and refresh the side panes. Handlers find their tab through TabOf, which
 * expects the view two levels below its ExtendedTabPage, and most of them do nothing when it
 * returns null. Scroll, wheel and key-up events all end in FollowScroll, which turns following the
 * end of the log on or off; in linked panes a scroll also moves the partner tab's view.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace TailExpert
{
    /// <summary>The handlers CreateListView wires into each tab's list view.</summary>
    public partial class MTailForm
    {
        /// <summary>
        /// Goes from the list view up through its parent to the tab page; null when either parent
        /// is missing or the grandparent is another kind of control.
        /// </summary>
        private static ExtendedTabPage TabOf(object sender)
        {
            return ((Control)sender).Parent?.Parent as ExtendedTabPage;
        }

        /// <summary>
        /// Virtual mode asks for each row by index, and the rows live only in _mItemsCache. An
        /// index outside the cache gets a blank row instead of an exception, with an empty
        /// ItemProperties in Tag and one empty cell per column, so lv_DrawSubItem and the selection
        /// handlers still find a Tag and every column.
        /// </summary>
        private void lv_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            var lv = (ExtendedListView)sender;
            if (e.ItemIndex >= 0 && e.ItemIndex < lv._mItemsCache.Count)
            {
                e.Item = lv._mItemsCache[e.ItemIndex];
            }
            else
            {
                var blank = new ListViewItem(string.Empty) { Tag = new ItemProperties() };
                // Starts at 1 because the item's own text is column 0: with 5 columns, 4 sub-items
                // are added, giving 5 cells.
                for (int i = 1; i < lv.Columns.Count; i++)
                {
                    blank.SubItems.Add(string.Empty);
                }
                e.Item = blank;
            }
        }

        private void lv_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
        }

        /// <summary>
        /// The row itself is not painted; with owner drawing on, lv_DrawSubItem paints every cell,
        /// while headers keep the default look.
        /// </summary>
        private void lv_DrawItem(object sender, DrawListViewItemEventArgs e)
        {
            e.DrawDefault = false;
        }

        /// <summary>Paints a cell: notify, group, highlight or selection colours, the bookmark and note marks, the merge source colour.</summary>
        private void lv_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            // A row without ItemProperties is painted with default properties, that is, the item's
            // own colours and no marks.
            var props = e.Item.Tag as ItemProperties ?? new ItemProperties();
            Color back = e.Item.BackColor;
            Color fore = e.Item.ForeColor;
            // Each later check overwrites the earlier one, so the order sets the precedence:
            // selection, then highlight, then group, then notify, then the item's colours. A row
            // that is both notified and highlighted, and not selected, shows the highlight
            // colours.
            if (props.bNotify)
            {
                back = props.bgNotifyColor;
                fore = props.fgNotifyColor;
            }
            if (props.bGroup)
            {
                back = props.bgGroupColor;
                fore = props.fgGroupColor;
            }
            if (props.bHighLight)
            {
                back = props.bgHighLightColor;
                fore = props.fgHighLightColor;
            }
            if (e.Item.Selected)
            {
                back = SystemColors.Highlight;
                fore = SystemColors.HighlightText;
            }
            // The merge source colour covers only the background of column 0 and wins even over
            // the selection; it is skipped when it is empty or the same as the global background.
            if (e.ColumnIndex == 0 && !props.tabColor.IsEmpty && props.tabColor != Preferences.Instance.mGlobalSettings.mBgColor)
            {
                back = props.tabColor;
            }
            using (var brush = new SolidBrush(back))
            {
                e.Graphics.FillRectangle(brush, e.Bounds);
            }
            // A bookmark or comment mark takes the place of the text in its cell: the bookmark bar
            // in column 0 when mBookMarkImageIndex is 1, the circle in column 1 when
            // mCalloutImageIndex is 2. For a 20 px row the bar is 8 by 16 at 4,2 inside the cell;
            // Math.Max keeps both marks at least 4 px on very low rows.
            if (e.ColumnIndex == 0 && props.mBookMarkImageIndex == 1)
            {
                e.Graphics.FillRectangle(Brushes.RoyalBlue, e.Bounds.X + 4, e.Bounds.Y + 2, 8, Math.Max(4, e.Bounds.Height - 4));
            }
            else if (e.ColumnIndex == 1 && props.mCalloutImageIndex == 2)
            {
                e.Graphics.FillEllipse(Brushes.Orange, e.Bounds.X + 4, e.Bounds.Y + 2, Math.Max(4, e.Bounds.Height - 4), Math.Max(4, e.Bounds.Height - 4));
            }
            else
            {
                // NoPrefix shows an ampersand as it is instead of an underlined mnemonic; long
                // text is cut to one line with an ellipsis. A row without its own font uses the
                // view's font.
                TextRenderer.DrawText(e.Graphics, e.SubItem.Text, e.Item.Font ?? ((Control)sender).Font, e.Bounds, fore, TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
            }
            // The optional vertical grid is a line on each cell's right edge, drawn after the text
            // so it is not painted over.
            if (Preferences.Instance.mGlobalSettings.mVerticalGridLines)
            {
                e.Graphics.DrawLine(SystemPens.ControlLight, e.Bounds.Right - 1, e.Bounds.Top, e.Bounds.Right - 1, e.Bounds.Bottom);
            }
        }

        private void lv_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            var tab = TabOf(sender);
            if (tab == null || !e.IsSelected)
            {
                return;
            }
            var props = e.Item?.Tag as ItemProperties;
            int total = tab._mLogPanel._mTail.Sum(t => t.mTotalLines);
            UpdateStatusBarLineNr(tab, props?.mLineNr ?? 0, total);
            if (tab == MActivatedTab)
            {
                _mDetailForm.Update((ExtendedListView)sender);
            }
        }

        /// <summary>
        /// Refreshes the detail pane for the activated tab on any change of the selected indices,
        /// so one selection may reach _mDetailForm.Update through both this handler and
        /// lv_ItemSelectionChanged.
        /// </summary>
        private void lv_SelectedIndexChanged(object sender, EventArgs e)
        {
            var tab = TabOf(sender);
            if (tab != null && tab == MActivatedTab)
            {
                _mDetailForm.Update((ExtendedListView)sender);
            }
        }

        /// <summary>
        /// Only file drops are accepted, and only as a copy; anything else gets no drop effect.
        /// </summary>
        private void NewTab_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        /// <summary>
        /// Repeats the check on every move so the effect stays the same for the whole drag.
        /// </summary>
        private void Lv_DragOver(object sender, DragEventArgs e)
        {
            NewTab_DragEnter(sender, e);
        }

        /// <summary>Files dropped on a log view open in new tabs on that side.</summary>
        private void NewTab_DragDrop(object sender, DragEventArgs e)
        {
            if (!(e.Data.GetData(DataFormats.FileDrop) is string[] files))
            {
                return;
            }
            var tab = TabOf(sender);
            // Files open on the right only when the view's tab lies in fileTabsR; a view outside
            // any tab opens them on the left.
            var side = tab != null && tab.Parent == fileTabsR ? Preferences.Side.Right : Preferences.Side.Left;
            // Paths that are not existing files, such as folders, are dropped before FileLogTab is
            // called; if none remain, it gets an empty array.
            FileLogTab(files.Where(File.Exists).ToArray(), false, false, null, side, false);
        }

        private void lv_FontChanged(object sender, EventArgs e)
        {
            var tab = TabOf(sender);
            if (tab != null)
            {
                // The new font is stored in the tab's properties in serializable form.
                tab._mLogPanel._mTabProperties.mFont = new Preferences.SerializableFont(((Control)sender).Font);
            }
        }

        private void lv_LocationChanged(object sender, EventArgs e)
        {
            ((Control)sender).Invalidate();
        }

        /// <summary>
        /// While the tab follows the end of the log, a resize keeps the last cached row in view. An
        /// empty cache is skipped, since EnsureVisible needs a valid index.
        /// </summary>
        private void lv_Resize(object sender, EventArgs e)
        {
            var tab = TabOf(sender);
            var lv = (ExtendedListView)sender;
            if (tab != null && tab._mLogPanel._mScroll && lv._mItemsCache.Count > 0)
            {
                lv.EnsureVisible(lv._mItemsCache.Count - 1);
            }
        }

        private void lv_MouseLeave(object sender, EventArgs e)
        {
            var lv = (ExtendedListView)sender;
            // The tooltip stays open while it has the focus.
            if (lv.Mtooltip != null && !lv.Mtooltip.Focused)
            {
                lv.Mtooltip.Hide(lv, false, 500);
            }
        }

        /// <summary>A double click bookmarks the row, or removes its bookmark.</summary>
        private void lv_DoubleClick(object sender, EventArgs e)
        {
            var tab = TabOf(sender);
            var lv = (ExtendedListView)sender;
            if (tab == null || lv.SelectedIndices.Count == 0)
            {
                return;
            }
            ToggleBookmark(tab, lv.SelectedIndices[0]);
        }

        /// <summary>Adds a bookmark on the row at the cache index, or removes the one it has.</summary>
        public void ToggleBookmark(ExtendedTabPage tab, int index)
        {
            var lv = tab._mLogPanel._mlistview;
            // An index outside the cache does nothing.
            if (index < 0 || index >= lv._mItemsCache.Count)
            {
                return;
            }
            var props = (ItemProperties)lv._mItemsCache[index].Tag;
            var bookmarks = tab._mLogPanel._mTabProperties.mBookmarks;
            // Bookmarks are keyed by the row's mLineNr, not by its cache index. Remove returning
            // true means the line had a bookmark, so the mark is cleared. Otherwise a bookmark is
            // stored and the mark set to 1, the value lv_DrawSubItem draws as the blue bar.
            if (bookmarks.Remove(props.mLineNr))
            {
                props.mBookMarkImageIndex = 0;
            }
            else
            {
                bookmarks[props.mLineNr] = new Preferences.Bookmark(props.mLineNr);
                props.mBookMarkImageIndex = 1;
            }
            // Invalidate is needed because the mark is read from the Tag only when cells are
            // painted; the bookmark pane is then rebuilt for this tab.
            lv.Invalidate();
            _mBookmarkForm.UpdateListview(tab);
        }

        private void toggleBookmarkToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Acts on the activated tab and only on its first selected row, as the double click
            // and Ctrl+B do.
            var tab = MActivatedTab;
            if (tab != null && tab._mLogPanel._mlistview.SelectedIndices.Count > 0)
            {
                ToggleBookmark(tab, tab._mLogPanel._mlistview.SelectedIndices[0]);
            }
        }

        /// <summary>Attaches the typed comment to the selected row; its hash keeps it on that line.</summary>
        private void addCommentToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var tab = MActivatedTab;
            if (tab == null || tab._mLogPanel._mlistview.SelectedIndices.Count == 0)
            {
                return;
            }
            int index = tab._mLogPanel._mlistview.SelectedIndices[0];
            var props = (ItemProperties)tab._mLogPanel._mlistview._mItemsCache[index].Tag;
            // Any existing comment of the line is read so the dialog opens with it; callout stays
            // null when there is none.
            tab._mLogPanel._mTabProperties.mCallouts.TryGetValue(props.mLineNr, out var callout);
            using (var dialog = new TextInputDialog("Comment on line " + props.mLineNr, "Comment", callout?.mText ?? string.Empty))
            {
                // Only OK stores the text, through AddComment; cancelling leaves any existing
                // comment as it was.
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    AddComment(tab, index, dialog.Value);
                }
            }
        }

        /// <summary>
        /// The index must lie inside the cache, since it is read without a check. The hash input is
        /// the ToString of every sub-item from index 2 on, joined with no separator. Its lowercase
        /// hex MD5 is stored with the text under the row's mLineNr, replacing any earlier comment
        /// of that line. The mark value 2 is what lv_DrawSubItem draws as the orange circle in
        /// column 1.
        /// </summary>
        public void AddComment(ExtendedTabPage tab, int index, string text)
        {
            var item = tab._mLogPanel._mlistview._mItemsCache[index];
            string input = string.Empty;
            for (var i = 2; i < item.SubItems.Count; i++)
            {
                input += item.SubItems[i]?.ToString();
            }
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                tab._mLogPanel._mTabProperties.mCallouts[((ItemProperties)item.Tag).mLineNr] = new Preferences.CalloutProperties { mText = text, mHash = GetMd5Hash(md5, input) };
            }
            ((ItemProperties)item.Tag).mCalloutImageIndex = 2;
            tab._mLogPanel._mlistview.Invalidate();
            _mCommentForm.UpdateListview(tab);
        }

        /// <summary>The messages label of the status bar shows or hides the messages pane.</summary>
        private void toolStripStatusMessages_Click(object sender, EventArgs e)
        {
            // The pane's contents are refreshed only when it has just been shown and a tab is
            // activated; hiding it leaves them as they were.
            panelMessages.Visible = !panelMessages.Visible;
            if (panelMessages.Visible && MActivatedTab != null)
            {
                _mMessagesForm.UpdateForm(MActivatedTab);
            }
        }

        private void lv_OnColumnClick(object sender, ColumnClickEventArgs e)
        {
            var lv = (ExtendedListView)sender;
            lv.FitColumn(e.Column);
        }

        /// <summary>
        /// A right click hides a column by setting its width to 0, or shows a hidden one again at
        /// 100 px; a column at any width above 0 is hidden.
        /// </summary>
        private void lv_ColumnRightClick(object sender, ColumnClickEventArgs e)
        {
            var lv = (ExtendedListView)sender;
            lv.Columns[e.Column].Width = lv.Columns[e.Column].Width > 0 ? 0 : 100;
        }

        private void lv_ColumnReordered(object sender, ColumnReorderedEventArgs e)
        {
            // A move is cancelled when the column comes from or goes to one of the first three
            // display positions, so those columns stay in front. Moving the column at 5 to 2 is
            // refused, while 5 to 4 is allowed.
            if (e.OldDisplayIndex < 3 || e.NewDisplayIndex < 3)
            {
                e.Cancel = true;
            }
        }

        private void lv_ColumnWidthChanging(object sender, ColumnWidthChangingEventArgs e)
        {
            // With the size lock on, a drag on the divider is cancelled and the width is held at
            // its current value.
            if (((ExtendedListView)sender).LockColumnSize)
            {
                e.Cancel = true;
                e.NewWidth = ((ExtendedListView)sender).Columns[e.ColumnIndex].Width;
            }
        }

        private void lv_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
        {
            var tab = TabOf(sender);
            if (tab != null)
            {
                // Any width change clears _mFirstTimeResize on the tab.
                tab._mLogPanel._mFirstTimeResize = false;
            }
        }

        private void lv_MouseDown(object sender, MouseEventArgs e)
        {
            // lastHitInfo is overwritten on both press and release, so it holds the row and cell
            // under the last button change.
            lastHitInfo = ((ListView)sender).HitTest(e.Location);
        }

        private void lv_MouseUp(object sender, MouseEventArgs e)
        {
            lastHitInfo = ((ListView)sender).HitTest(e.Location);
        }

        private void lv_MouseClick(object sender, MouseEventArgs e)
        {
            var tab = TabOf(sender);
            // A click in the view of a tab that is not the activated one activates it, as
            // selecting its header would.
            if (tab != null && tab != MActivatedTab)
            {
                UpdateTabStatus((TabControlDnD)tab.Parent, tab, true, true);
            }
        }

        private void lv_MouseMove(object sender, MouseEventArgs e)
        {
            var lv = (ExtendedListView)sender;
            // Moving the pointer starts hiding a shown tooltip that has an mObject set.
            if (lv.Mtooltip != null && lv.Mtooltip.Visible && lv.Mtooltip.mObject != null)
            {
                lv.Mtooltip.Hide(lv, false, 1000);
            }
        }

        /// <summary>Shows a long line whole in the tooltip when the pointer rests on it.</summary>
        private void lv_ItemMouseHover(object sender, ListViewItemMouseHoverEventArgs e)
        {
            var lv = (ExtendedListView)sender;
            if (e.Item == null || lv.Mtooltip == null)
            {
                return;
            }
            string text = Item2Text(e.Item);
            // Only text longer than 120 characters, as built by Item2Text, gets a tooltip; it is
            // placed at the pointer in the view's own coordinates.
            if (text.Length > 120)
            {
                lv.Mtooltip.Show(lv, text, lv.PointToClient(Cursor.Position));
            }
        }

        private void lv_ItemDrag(object sender, ItemDragEventArgs e)
        {
            // Dragging a row carries its text, as Item2Text builds it, as a copy.
            if (e.Item is ListViewItem item)
            {
                ((Control)sender).DoDragDrop(Item2Text(item), DragDropEffects.Copy);
            }
        }

        /// <summary>Scrolling away from the end stops following it; scrolling back to the end follows again.</summary>
        private void FollowScroll(object sender)
        {
            var tab = TabOf(sender);
            var lv = (ExtendedListView)sender;
            if (tab == null)
            {
                return;
            }
            // last is one past the last visible row, and normally the end is reached when it
            // covers the whole cache. With 1000 rows, topIndex 960 and 40 rows visible give 1000,
            // so following is on; topIndex 900 gives 940, so it is off. In reverse order the
            // newest line is at the top, so the end is topIndex 0.
            int last = lv.topIndex + lv.GetVisibleCount();
            bool atEnd = tab._mLogPanel._mTabProperties.mReverseOrder ? lv.topIndex == 0 : last >= lv._mItemsCache.Count;
            // State and buttons change only when the answer differs, so repeated scrolls at the
            // end do nothing; _mPrevScroll is kept equal to _mScroll.
            if (tab._mLogPanel._mScroll != atEnd)
            {
                tab._mLogPanel._mScroll = atEnd;
                tab._mLogPanel._mPrevScroll = atEnd;
                if (tab == MActivatedTab)
                {
                    UpdateToolButtons(tab);
                }
            }
        }

        private void lv_Scroll(object sender, ScrollEventArgs e)
        {
            FollowScroll(sender);
        }

        private void lv_onScroll(object sender, ScrollEventArgs e)
        {
            var tab = TabOf(sender);
            // Runs only for a tab with a link partner while the panes are linked. The partner's
            // top row becomes the new scroll value minus the pane offset, clamped to its cache:
            // value 50, offset 10 and 30 rows on the other side put it at row 29. For an empty
            // partner the clamp yields 0, and the count check skips it.
            if (tab?._mLinkTab != null && splitContainer3.PanelsLinked)
            {
                var other = tab._mLinkTab._mLogPanel._mlistview;
                int index = Math.Max(0, Math.Min(other._mItemsCache.Count - 1, e.NewValue - splitContainer3.Offset));
                if (index >= 0 && other._mItemsCache.Count > 0)
                {
                    other.topIndex = index;
                }
            }
        }

        private void lv_MouseWheel(object sender, MouseEventArgs e)
        {
            FollowScroll(sender);
        }

        private void lv_KeyDown(object sender, KeyEventArgs e)
        {
            var tab = TabOf(sender);
            if (tab == null)
            {
                return;
            }
            // Ctrl+G runs the same handler as the Goto menu item and Ctrl+B toggles the bookmark
            // of the first selected row; other keys pass through.
            if (e.Control && e.KeyCode == Keys.G)
            {
                gotoToolStripMenu_Click(sender, e);
            }
            else if (e.Control && e.KeyCode == Keys.B && ((ListView)sender).SelectedIndices.Count > 0)
            {
                ToggleBookmark(tab, ((ListView)sender).SelectedIndices[0]);
            }
        }

        private void lv_KeyUp(object sender, KeyEventArgs e)
        {
            FollowScroll(sender);
        }

        private void controlWatcher_MouseEnter(object sender, EventArgs e)
        {
            // With auto-hide on and the config panel shown, entering the watched control starts
            // panelHideTimer.
            if (Preferences.Instance.mGlobalSettings.mAutoHidePanel && !splitContainer2.Panel2Collapsed)
            {
                panelHideTimer.Start();
            }
        }
    }
}
