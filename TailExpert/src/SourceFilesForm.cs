/*
 * Shows the bookmarks of one tab's log panel in a virtual list view, where each row copies the
 * main log row for its bookmarked line number. UpdateListview sets the target tab, rebuilds the
 * columns when needed, and sizes the list to the smaller of the main row cache count and the
 * bookmark count. It then fills this list's row cache by calling the virtual-item handler
 * directly, so row i stands for the i-th bookmark entry. A left click jumps to the matching main
 * row and stops autoscroll, and the context menu either removes a bookmark or trims the main row
 * cache down to the bookmarked lines. Both _mTab and the main list's _mItemsCache are shared state
 * that these handlers read and change.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Reflection;
using log4net;

namespace TailExpert
{
    public partial class SourceFilesForm : Form
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The tab whose bookmarks are listed. It is set by UpdateListview, and every handler
        /// returns early or does nothing while it is null.
        /// </summary>
        private ExtendedTabPage _mTab;
        /// <summary>
        /// The last tab whose columns were built in the Shown handler, so that showing the form
        /// again for the same tab does not rebuild them.
        /// </summary>
        private ExtendedTabPage _mTabShown;
        private bool bChangedFromMenu;
        public delegate void SetScrollStateHandler(bool scroll, Preferences.Side side);
        /// <summary>
        /// Raised from the left-click handler with false and the tab's side when jumping to a
        /// bookmarked row. It is invoked without a null check, so a subscriber must be attached
        /// before rows can be clicked.
        /// </summary>
        public event SetScrollStateHandler SetScrollStateIcon;
        public delegate void GetPanelsLinkedStateHandler(out bool linked, out int offset);
        public event GetPanelsLinkedStateHandler PanelsLinked;
        private delegate void SetAddEntryCallback(ExtendedTabPage tab, int linenr, string message);
        /// <summary>
        /// Header images in add order: index 0 Empty, 1 Flag, 2 RoundGreen.
        /// </summary>
        private ImageList _mHeaderImages = new ImageList();

        /// <summary>
        /// Returns true when any cached row's text equals the decimal form of linenr. For example,
        /// 42 matches a row whose Text is "42" but not one whose Text is "042".
        /// </summary>
        public bool Contains(int linenr)
        {
            foreach (var item in mListView._mItemsCache)
            {
                if (String.Compare(item.Text, linenr.ToString()) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the first cached row of lv that matches linenumber, returning its cache index or
        /// -1. With useTag the match is against the row Tag's mLineNrStr, and rows with a null Tag
        /// are skipped; without it the match is against the row's Text.
        /// </summary>
        private int IndexOfLineNumber(ExtendedListView lv, bool useTag, string linenumber)
        {
            int index = -1;
            ListViewItem item = null;

            if (useTag)
            {
                item = lv._mItemsCache.Find(x => (x != null) && (x.Tag != null) && (((MTailForm.ItemProperties)(x.Tag)).mLineNrStr == linenumber));
            }
            else
            {
                item =  lv._mItemsCache.Find(x => (x != null) && (x.Text == linenumber));
            }

            if (item != null)
            {
                index = lv._mItemsCache.IndexOf(item);
            }

            return index;
        }

        public void Enable(bool b)
        {
            if (mListView != null)
            {
                mListView.Enabled = b;
            }
        }
        public void SetRightToLeft(bool rightToLeft)
        {
            if (mListView != null)
            { 
                mListView.RightToLeft = (rightToLeft) ? RightToLeft.Yes : RightToLeft.No; 
            }
        }
        /// <summary>
        /// Copies column widths from the main list so the bookmark columns line up with it. The
        /// offset is mFirstDynamicColumnIndex - 1: with 8 main columns and a first dynamic index of
        /// 3, the offset is 2, and columns 1..5 here take the widths of main columns 3..7. Column 0
        /// keeps its own width.
        /// </summary>
        private void AutoResizeColumns(ExtendedTabPage tab, int from)
        {
            // Returns without change if this list has fewer columns than the main count minus the
            // offset, because the loop below would index past its end.
            if (tab == null || tab._mLogPanel._mlistview == null ||
                mListView.Columns.Count < tab._mLogPanel._mlistview.Columns.Count - (_mTab._mLogPanel._mTabProperties.mLogFormat.mFirstDynamicColumnIndex - 1))
            {
                return;
            }

            for (int i = 1; i < tab._mLogPanel._mlistview.Columns.Count - (_mTab._mLogPanel._mTabProperties.mLogFormat.mFirstDynamicColumnIndex - 1); i++)
            {
                mListView.Columns[i].Width =
                  tab._mLogPanel._mlistview.Columns[i + (_mTab._mLogPanel._mTabProperties.mLogFormat.mFirstDynamicColumnIndex - 1)].Width;
            }
        }

        /// <summary>
        /// Returns the pixel width of s plus padding of up to two "W" widths, so short strings get
        /// less padding. For example, with W at 10 px and "ab" at 14 px the result is ceil(2*10 +
        /// 14) = 34. If measuring s throws, only the padding is returned.
        /// </summary>
        private int MeasureString(string s, Font f)
        {
            System.Drawing.Graphics g = this.CreateGraphics();
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
            // This sets a flag on the process-wide StringFormat.GenericTypographic instance, so it
            // affects every later user of that instance.
            StringFormat.GenericTypographic.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
            SizeF sizeOfSampleCharacter = g.MeasureString("W", f);
            SizeF sizeOfInputString = new SizeF(0, 0);
            try
            {
                sizeOfInputString = g.MeasureString(s, f);
            }
            catch (Exception e)
            {
            }
            return (int)Math.Ceiling(sizeOfSampleCharacter.Width * (Math.Min(2, s.Length)) + sizeOfInputString.Width);
        }

        /// <summary>
        /// Returns true only if the text parses as a double under the invariant culture: "1.5"
        /// gives true and "abc" gives false.
        /// </summary>
        private bool IsValidNumberFormat(string dateFormat)
        {
            try
            {
                double.Parse(dateFormat, System.Globalization.CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Clears the columns and cached rows inside one BeginUpdate/EndUpdate pair. It then
        /// applies the tab's font and adds the fixed Line, Path and Linenumber columns.
        /// </summary>
        public void SetListViewFormat(ExtendedTabPage tab)
        {
            mListView.BeginUpdate();
            mListView.Columns.Clear();
            mListView._mItemsCache.Clear();
            mListView.EndUpdate();

            mListView.SmallImageList = _mHeaderImages;
            mListView.Font = tab._mLogPanel._mTabProperties.mFont.ToFont();
            mListView.RightToLeft = (Preferences.Instance.mGlobalSettings.mRightToLeft) ? RightToLeft.Yes : RightToLeft.No;
            mListView.Columns.Add("Line\0", "Line\0");
            mListView.Columns.Add("Path", "Path");
            mListView.Columns.Add("Linenumber", "Linenumber");
            mListView.HeaderStyle = ColumnHeaderStyle.Clickable;
            // A width of 0 hides the line column when the tab has line numbers turned off.
            mListView.Columns[0].Width = (tab._mLogPanel._mTabProperties.mShowLineNr) ? 80 : 0;
            mListView.Columns[1].Width = 1000;         
        }
        
        /// <summary>
        /// Builds the same three columns as SetListViewFormat but without a tab, so the font is
        /// left as it is and the line column is always 80 wide.
        /// </summary>
        public void ResetListViewFormat()
        {
            mListView.RightToLeft = (Preferences.Instance.mGlobalSettings.mRightToLeft) ? RightToLeft.Yes : RightToLeft.No;
            mListView.Columns.Clear();
            mListView._mItemsCache.Clear();
            mListView.SmallImageList = _mHeaderImages;
            mListView.RightToLeft = (Preferences.Instance.mGlobalSettings.mRightToLeft) ? RightToLeft.Yes : RightToLeft.No;
            mListView.Columns.Add("Line\0", "Line\0");
            mListView.Columns.Add("Path", "Path");
            mListView.Columns.Add("Linenumber", "Linenumber");
            mListView.HeaderStyle = ColumnHeaderStyle.Clickable;
            mListView.Columns[0].Width = 80;
            mListView.Columns[1].Width = 1000;
        }

        private void lv_onScroll(object sender, ScrollEventArgs e)
        {
        }

        /// <summary>
        /// Update bookmark listview
        /// </summary>
        /// <param name="tab"></param>
        public void UpdateListview(ExtendedTabPage tab)
        {
            if (tab != null)
            {
                // A rebuild is needed when the tab changes or the column count no longer matches
                // the main list's count minus the dynamic-column offset. The offset is read from
                // the previous _mTab before the assignment below.
                bool b = ((_mTab != tab) || (mListView.Columns.Count != tab._mLogPanel._mlistview.Columns.Count - (_mTab._mLogPanel._mTabProperties.mLogFormat.mFirstDynamicColumnIndex-1)));
                _mTab = tab;
                if(b)
                    SetListViewFormat(_mTab);

                // The row count is the smaller of the main row cache count and the bookmark count.
                // For example, 3 bookmarks and 2 cached main rows give 2 rows.
                mListView.SetVirtualListSize(Math.Max(0, Math.Min(_mTab._mLogPanel._mlistview._mItemsCache.Count, _mTab._mLogPanel._mTabProperties.mBookmarks.Count())));
                // Builds the whole row cache now by calling the retrieval handler for each index,
                // so the cache holds the same items the virtual list would request.
                mListView._mItemsCache = Enumerable.Range(0, mListView.VirtualListSize).Select(i => { var r = new RetrieveVirtualItemEventArgs(i); mListView_RetrieveVirtualItem(mListView, r); return r.Item; }).ToList();

                mListView.Invalidate();
                mListView.Update();

                AutoResizeColumns(_mTab, 0);
            }
            else
            {
                // With no tab, the list is emptied and reset to the default columns with zero
                // rows.
                if (mListView != null)
                {
                    mListView._mItemsCache.Clear();
                    ResetListViewFormat();

                    mListView.SetVirtualListSize(0);
                    mListView.Invalidate();
                    mListView.Update();
                }
            }
        }

        /// <summary>
        /// Builds the row for bookmark e.ItemIndex by finding the main row whose Tag line number
        /// equals the bookmark's lineNr. The row's Text is that main row's third cell, its Tag is
        /// the main row's Tag, and the remaining cells are copied from the main row.
        /// </summary>
        private void mListView_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            ExtendedListView lv = (ExtendedListView)sender;
            if (_mTab == null) 
                return;
                        
            if (_mTab._mLogPanel._mTabProperties.mBookmarks != null &&
                e.ItemIndex >= 0 && e.ItemIndex < _mTab._mLogPanel._mTabProperties.mBookmarks.Count)
            {
                int index = -1;
                int i = e.ItemIndex;
                var lv1 = _mTab._mLogPanel._mlistview;
                bool useTag = true;
                // ElementAt walks the bookmark collection in its enumeration order, so row i is
                // tied to that order.
                KeyValuePair<int, Preferences.Bookmark> bm = _mTab._mLogPanel._mTabProperties.mBookmarks.ElementAt(i);
                index = IndexOfLineNumber(lv1, useTag, bm.Value.lineNr.ToString());
                if (index >= 0)
                {
                    var item = new ListViewItem { Text = _mTab._mLogPanel._mlistview._mItemsCache[index].SubItems[2].Text, Tag = _mTab._mLogPanel._mlistview._mItemsCache[index].Tag };
                    // Cells copy the main row's columns from mFirstDynamicColumnIndex on.
                    for (int s = _mTab._mLogPanel._mTabProperties.mLogFormat.mFirstDynamicColumnIndex; s < _mTab._mLogPanel._mlistview.Columns.Count; s++)
                    {
                        item.SubItems.Add(_mTab._mLogPanel._mlistview._mItemsCache[index].SubItems[s].Text);
                    }
                    e.Item = item;
                }
                else
                {
                    // A bookmark whose line is not in the main cache gets a blank row, so the
                    // index still yields an item.
                    var item = new ListViewItem { Text = "" };
                    for (int s = 0; s < lv.Columns.Count; s++)
                    {
                        item.SubItems.Add("");
                    }
                    e.Item = item;
                }
            }
            else
            {
                // Out-of-range indexes or missing bookmarks also get a blank row with one empty
                // cell per column after the text.
                var item = new ListViewItem { Text = "" };
                for (int s = 0; s < lv.Columns.Count; s++)
                {
                    item.SubItems.Add("");
                }
                e.Item = item;
            }
        }

        public SourceFilesForm()
        {
            InitializeComponent();

            mListView.SetVirtualListSize(0);

            // In virtual mode, rows are supplied by RetrieveVirtualItem instead of being added to
            // Items.
            mListView.VirtualMode = true;
            mListView._mSourceTab = null;
            mListView.Dock = System.Windows.Forms.DockStyle.Fill;
            mListView.FullRowSelect = true;
            mListView.GridLines = true;
            mListView.HideSelection = false;
            mListView.LockColumnSize = false;
            mListView.Margin = new System.Windows.Forms.Padding(0);
            mListView.Name = "mListView";
            mListView.ScrollPosition = 0;
            mListView.TabIndex = 0;
            mListView.topIndex = 0;
            mListView.UseCompatibleStateImageBehavior = false;
            mListView.View = System.Windows.Forms.View.Details;
            mListView.HeaderStyle = ColumnHeaderStyle.Clickable;
            mListView.RightToLeft = (Preferences.Instance.mGlobalSettings.mRightToLeft) ? RightToLeft.Yes : RightToLeft.No;
            mListView.SizeChanged += new System.EventHandler(this.listView_SizeChanged);
            mListView.RetrieveVirtualItem += new System.Windows.Forms.RetrieveVirtualItemEventHandler(this.mListView_RetrieveVirtualItem);
            mListView.onScroll += new System.Windows.Forms.ScrollEventHandler(lv_onScroll);
            mListView.MouseClick += new MouseEventHandler(mListView_MouseClick);
            mListView.MouseDown += new MouseEventHandler(mListView_MouseDown);

            _mHeaderImages.Images.Add(Properties.Resources.Empty);
            _mHeaderImages.Images.Add(Properties.Resources.Flag);
            _mHeaderImages.Images.Add(Properties.Resources.RoundGreen);
        }

        /// <summary>
        /// Toggles the sort between ascending and descending on the clicked column and sorts the
        /// row cache in place. Any order other than Descending sorts descending first. It then
        /// repaints and updates the header arrow.
        /// </summary>
        private static void mListView_OnColumnClick(object sender, ColumnClickEventArgs e)
        {
            ExtendedListView mListView = (ExtendedListView)sender;
            if (mListView.mSortOrder == SortOrder.Descending)
            {
                mListView._mItemsCache.Sort(new ExtendedListView.ListViewColumnComparer(e.Column, SortOrder.Ascending));
                mListView.mSortOrder = SortOrder.Ascending;
            }
            else
            {
                mListView._mItemsCache.Sort(new ExtendedListView.ListViewColumnComparer(e.Column, SortOrder.Descending));
                mListView.mSortOrder = SortOrder.Descending;
            }
            mListView.Invalidate();
            mListView.SetSortIcon(e.Column, mListView.mSortOrder);
        }

        /// <summary>
        /// On a left click on a row, finds the main row whose Tag line number equals the clicked
        /// row's text. When found, it stops the panel's autoscroll and flags the main row with
        /// image index 1. It then selects, scrolls to and focuses that row. Any exception is logged
        /// and swallowed.
        /// </summary>
        private void mListView_MouseClick(object sender, MouseEventArgs e)
        {
            ListView tv = (ListView)sender;
            if (e.Button == MouseButtons.Left)
            {
                try
                {
                    ListViewHitTestInfo info = tv.HitTest(e.X, e.Y);
                    if (info.Item != null)
                    {
                        if (_mTab == null)
                            return;
                        // The main list's selection is cleared before the lookup, so a click on a
                        // bookmark whose line is missing still leaves nothing selected there.
                        _mTab._mLogPanel._mlistview.SelectedIndices.Clear();
                        int index = IndexOfLineNumber(_mTab._mLogPanel._mlistview, true, info.Item.Text);
                        if (index >= 0 && index < _mTab._mLogPanel._mlistview._mItemsCache.Count)
                        {
                            MTailForm.ItemProperties iProps = (MTailForm.ItemProperties)(_mTab._mLogPanel._mlistview._mItemsCache[index].Tag);
                            _mTab._mLogPanel._mScroll = false;
                            _mTab._mLogPanel._mPrevScroll = false;
                            SetScrollStateIcon(false, _mTab.side);
                            iProps.mBookMarkImageIndex = 1; /// bookmark image for "bookmark & clicked"
                            _mTab._mLogPanel._mlistview.SelectedIndices.Add(index);
                            _mTab._mLogPanel._mlistview.EnsureVisible(index);
                            _mTab._mLogPanel._mlistview._mItemsCache[index].Selected = true;
                            _mTab._mLogPanel._mlistview._mItemsCache[index].EnsureVisible();
                            _mTab._mLogPanel._mlistview.Invalidate();
                            _mTab._mLogPanel._mlistview.Focus();
                        }
                        else
                        {
                            // When the line is no longer in the main cache, the bookmark at the
                            // clicked row's position is deleted. This change is not shown here
                            // until the next UpdateListview.
                            _mTab._mLogPanel._mTabProperties.mBookmarks.Remove(_mTab._mLogPanel._mTabProperties.mBookmarks.ElementAt(info.Item.Index).Key);
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// A right-click shows the context menu only over a row. The list fills the form with no
        /// margin, so the event location is converted to screen coordinates through the form.
        /// </summary>
        private void mListView_MouseDown(object sender, MouseEventArgs e)
        {
            mListView = (ExtendedListView)sender;
            ListViewItem item = mListView.GetItemAt(e.X, e.Y);

            if (e.Button == MouseButtons.Right && item != null)
            {
                Point showAt = this.PointToScreen(e.Location);
                contextMenuStrip.Show(showAt);
            }
        }
        private void removeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (_mTab == null)
                return;
            // Only the first selected row is handled. Row i is the i-th bookmark, so its line
            // number is that bookmark's key. The main row's bookmark image is reset only if that
            // line is still cached, but the bookmark entry is removed either way.
            if (mListView._mItemsCache.Count > 0 && mListView.SelectedIndices.Count > 0)
            {
                int nr = _mTab._mLogPanel._mTabProperties.mBookmarks.ElementAt(mListView.SelectedIndices[0]).Key;
                int index = IndexOfLineNumber(_mTab._mLogPanel._mlistview, true, nr.ToString());
                if (index >= 0 && index < _mTab._mLogPanel._mlistview._mItemsCache.Count)
                {
                    MTailForm.ItemProperties prop = (MTailForm.ItemProperties)(_mTab._mLogPanel._mlistview._mItemsCache[index].Tag);
                    prop.mBookMarkImageIndex = 0; /// unset
                }
                _mTab._mLogPanel._mTabProperties.mBookmarks.Remove(nr);
                // The row cache is rebuilt, so the rows after the removed one move up to match the
                // remaining bookmark entries.
                UpdateListview(_mTab);
                // The main list is invalidated so that its reset bookmark image is redrawn.
                _mTab._mLogPanel._mlistview.Invalidate();
            }
        }

        /// <summary>
        /// The virtual size is set to 0 before the cache is cleared, so the control requests no
        /// rows while the columns are rebuilt.
        /// </summary>
        public void ClearAll()
        {
            if (mListView != null)
            {
                mListView.SetVirtualListSize(0);
                mListView._mItemsCache.Clear();
                mListView.Invalidate();
                ResetListViewFormat();
            }
        }

        private void listView_SizeChanged(object sender, System.EventArgs e)
        {
            if (_mTab != null)
            { 
                AutoResizeColumns(_mTab, 0); 
            }
        }

        private void mListView_MouseEnter(object sender, System.EventArgs e)
        {
            mListView = (ExtendedListView)sender;
            mListView.Focus();
        }

        private void filterOnSelectedToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int index = 0;
            if (_mTab == null || _mTab._mLogPanel._mlistview._mItemsCache.Count == 0)
                return;
            _mTab._mLogPanel._mlistview.BeginUpdate();
            do
            {
                ListViewItem item = _mTab._mLogPanel._mlistview._mItemsCache[index];
                bool bExist = true;
                // bExist stays true when no bookmark row matches the main row, and such a main row
                // is removed below.
                foreach (ListViewItem it in mListView._mItemsCache)
                {
                    if (((MTailForm.ItemProperties)item.Tag).mLineNrStr == it.Text) 
                    {
                        bExist = false;
                        break;
                    }
                }

                if(bExist)
                {
                    // The index advances only when a row is kept; the next row moves into the
                    // same slot.
                    _mTab._mLogPanel._mlistview._mItemsCache.RemoveAt(index);
                }
                else
                {
                    index++;
                }
            } while(index < _mTab._mLogPanel._mlistview._mItemsCache.Count);
            // The main list's virtual size is updated so that it no longer requests indexes past
            // the shortened cache.
            _mTab._mLogPanel._mlistview.SetVirtualListSize(_mTab._mLogPanel._mlistview._mItemsCache.Count);
            _mTab._mLogPanel._mlistview.EndUpdate();
        }

        /// <summary>
        /// When the form is shown, the columns are rebuilt only if the current tab differs from the
        /// one last formatted here.
        /// </summary>
        private void BookmarkForm_Shown(object sender, EventArgs e)
        {
            if (_mTab != null)
            {
                if (_mTab != _mTabShown)
                {
                    SetListViewFormat(_mTab);
                    _mTabShown = _mTab;
                }
            }
        }
    }
     
}
