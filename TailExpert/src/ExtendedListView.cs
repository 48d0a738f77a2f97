/*
 * A ListView for log rows with its own scroll reporting: mouse wheel, arrow and page keys and
 * native scroll messages all end in RaiseScroll, which records the top row in ScrollPosition and
 * raises both Scroll and onScroll with it. It also sizes columns from the cached rows, asks the
 * tab's file engine to read back lines on demand, and sorts non-virtual lists through the nested
 * comparers; ControlWatcher and ToolTipEx are helpers for hover detection and a non-activating
 * tooltip.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TailExpert
{
    /// <summary>
    /// The list view of a log tab: in virtual mode it serves its rows from _mItemsCache; it also
    /// reports scrolling, right clicks on column headers and the mouse entering it.
    /// </summary>
    public class ExtendedListView : ListView
    {
        public List<ListViewItem> _mItemsCache = new List<ListViewItem>();
        public List<ListViewItem> _mHiddenItems = new List<ListViewItem>();
        public List<int> _mBlocksLoaded;
        public List<ListViewItem> _mVisibleItems;
        public ExtendedTabPage _mSourceTab;
        public ToolTipEx Mtooltip;
        public ControlWatcher controlWatcher = new ControlWatcher();
        public Timer columnResizeTimer = new Timer();
        public bool LockColumnSize;
        public int TotalLines;
        public int ScrollPosition;
        public SortOrder mSortOrder = SortOrder.None;

        public event ColumnClickEventHandler ColumnRightClick;
        public event ScrollEventHandler Scroll;
        public event ScrollEventHandler onScroll;

        private const int WM_HSCROLL = 0x114;
        private const int WM_VSCROLL = 0x115;

        public ExtendedListView()
        {
            DoubleBuffered = true;
        }

        /// <summary>Index of the first row shown.</summary>
        public int topIndex
        {
            get
            {
                // Any exception from TopItem, and an empty view, give 0, so reading the top row
                // cannot fail.
                try
                {
                    return TopItem != null ? TopItem.Index : 0;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
            set
            {
                // Out-of-range values are ignored; in virtual mode Items[value] asks for that row
                // through RetrieveVirtualItem.
                if (value >= 0 && value < Items.Count)
                {
                    TopItem = Items[value];
                }
            }
        }

        public void SetVirtualListSize(int size)
        {
            if (VirtualListSize != size)
            {
                VirtualListSize = size;
            }
            TotalLines = size;
        }

        /// <summary>Number of rows that fit in the client area.</summary>
        public int GetVisibleCount()
        {
            // Row height starts as the font height plus 4 and is replaced by the top row's real
            // height when there are rows; a failed measurement keeps the estimate, and Max(1)
            // guards the division.
            int rowHeight = Font.Height + 4;
            if (Items.Count > 0)
            {
                try
                {
                    rowHeight = Math.Max(1, GetItemRect(topIndex).Height);
                }
                catch (Exception)
                {
                }
            }
            // For example, a 400 pixel client with 20 pixel rows gives 20; a client shorter than
            // one row still gives 1.
            return Math.Max(1, ClientRectangle.Height / rowHeight);
        }

        /// <summary>
        /// Asks the tab's file engine to read the history from the given line on, so that a line
        /// no longer in the cache can be shown. Throws when the tab has no engine that can read back.
        /// </summary>
        public void LoadOnDemandFrom(int lineNr)
        {
            // Works only when the list sits directly in a LogPanel; the first engine that is a
            // FileTail and knows the line is used.
            var panel = Parent as LogPanel;
            if (panel == null)
            {
                throw new InvalidOperationException("The list view is not in a log panel");
            }
            foreach (var engine in panel._mTail)
            {
                // lineNr counts from 1 and must not exceed the number of entries in _crIndices.
                if (engine is FileTail fileTail && lineNr > 0 && lineNr <= fileTail._crIndices.Count)
                {
                    long from = lineNr > 1 ? fileTail._crIndices[lineNr - 2] : 0;
                    int last = Math.Min(fileTail._crIndices.Count, lineNr + Math.Max(GetVisibleCount(), 1)) - 1;
                    fileTail.OpenFileAndReadback(panel._mFilename, lineNr, from, fileTail._crIndices[last], true);
                    return;
                }
            }
            // Also reached when no engine is a FileTail or the line lies outside every engine's
            // range.
            throw new InvalidOperationException("Line " + lineNr + " cannot be loaded");
        }

        protected override void OnColumnClick(ColumnClickEventArgs e)
        {
            // Control.MouseButtons is the current button state; with the right button down the
            // click goes only to ColumnRightClick, and base.OnColumnClick, which raises
            // ColumnClick, is skipped.
            if ((MouseButtons & MouseButtons.Right) != 0)
            {
                ColumnRightClick?.Invoke(this, e);
                return;
            }
            base.OnColumnClick(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            // A positive delta is the wheel turned away from the user, reported as a small
            // decrement, toward the top.
            RaiseScroll(e.Delta > 0 ? ScrollEventType.SmallDecrement : ScrollEventType.SmallIncrement);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.PageUp || e.KeyCode == Keys.Up || e.KeyCode == Keys.Home)
            {
                RaiseScroll(ScrollEventType.SmallDecrement);
            }
            else if (e.KeyCode == Keys.PageDown || e.KeyCode == Keys.Down || e.KeyCode == Keys.End)
            {
                RaiseScroll(ScrollEventType.SmallIncrement);
            }
        }

        protected override void WndProc(ref Message m)
        {
            // The native control handles the message first, so topIndex already holds the scrolled
            // position when the event is raised.
            base.WndProc(ref m);
            if (m.Msg == WM_VSCROLL || m.Msg == WM_HSCROLL)
            {
                // The low word of wParam is the scroll request code, whose values match
                // ScrollEventType, for example 0 is SmallDecrement. Horizontal scrolling raises
                // the same events with the top row index.
                RaiseScroll((ScrollEventType)(m.WParam.ToInt64() & 0xFFFF));
            }
        }

        private void RaiseScroll(ScrollEventType type)
        {
            int top = topIndex;
            ScrollPosition = top;
            var args = new ScrollEventArgs(type, top);
            Scroll?.Invoke(this, args);
            onScroll?.Invoke(this, args);
        }

        public void columnResizeTimer_Tick(object sender, EventArgs e)
        {
            // Disabling first makes each start of the timer give one fit. Columns 0 to 2 are never
            // resized here, and nothing happens while LockColumnSize is set.
            columnResizeTimer.Enabled = false;
            if (LockColumnSize || Columns.Count == 0)
            {
                return;
            }
            for (int i = 3; i < Columns.Count; i++)
            {
                FitColumn(i);
            }
        }

        /// <summary>Widens or narrows a column to its header and the cached rows' text (virtual lists cannot size themselves).</summary>
        public void FitColumn(int column)
        {
            if (column < 0 || column >= Columns.Count)
            {
                return;
            }
            int width = TextRenderer.MeasureText(Columns[column].Text, Font).Width;
            // Only the last 2000 cached rows are measured, to bound the cost: a cache of 5000
            // measures rows 3000 to 4999.
            foreach (var item in _mItemsCache.Count > 2000 ? _mItemsCache.GetRange(_mItemsCache.Count - 2000, 2000) : _mItemsCache)
            {
                if (column < item.SubItems.Count)
                {
                    width = Math.Max(width, TextRenderer.MeasureText(item.SubItems[column].Text, item.Font ?? Font).Width);
                }
            }
            // Adds 12 pixels of margin and caps the width at 4000: a widest text of 150 gives 162.
            Columns[column].Width = Math.Min(width + 12, 4000);
        }

        /// <summary>Sorts the rows of a non-virtual list by the clicked column, text or number.</summary>
        public class ListViewColumnSorter : IComparer
        {
            public int SortColumn1 { get; set; }
            public SortOrder Order { get; set; } = SortOrder.None;

            /// <summary>The callers hand in their form; the sorter needs nothing from it.</summary>
            public ListViewColumnSorter(Form owner)
            {
            }

            public int Compare(object x, object y)
            {
                // With no order every pair compares equal; otherwise a new column comparer is
                // built for each comparison from the current SortColumn1 and Order.
                if (Order == SortOrder.None)
                {
                    return 0;
                }
                var a = (ListViewItem)x;
                var b = (ListViewItem)y;
                int result = new ListViewColumnComparer(SortColumn1, Order).Compare(a, b);
                return result;
            }
        }

        /// <summary>Compares two rows on one column: as numbers when both are numbers, else as text.</summary>
        public class ListViewColumnComparer : IComparer<ListViewItem>
        {
            private readonly int mColumn;
            private readonly SortOrder mOrder;

            public ListViewColumnComparer(int column, SortOrder order)
            {
                mColumn = column;
                mOrder = order;
            }

            public int Compare(ListViewItem x, ListViewItem y)
            {
                string a = mColumn < x.SubItems.Count ? x.SubItems[mColumn].Text : string.Empty;
                string b = mColumn < y.SubItems.Count ? y.SubItems[mColumn].Text : string.Empty;
                // Both texts must parse as double in the current culture for a numeric compare:
                // "9" sorts before "10" as numbers, where text order would put "10" first; "abc"
                // against "10" falls back to case-insensitive text. A missing subitem counts as
                // empty text.
                int result = double.TryParse(a, out double na) && double.TryParse(b, out double nb) ? na.CompareTo(nb) : string.Compare(a, b, StringComparison.CurrentCultureIgnoreCase);
                // Descending negates the result; any other order, None included, keeps ascending.
                return mOrder == SortOrder.Descending ? -result : result;
            }
        }
    }

    public static class ListViewExtensions
    {
        /// <summary>Marks the sorted column header with an arrow in its text.</summary>
        public static void SetSortIcon(this ListView listView, int columnIndex, SortOrder order)
        {
            for (int i = 0; i < listView.Columns.Count; i++)
            {
                var header = listView.Columns[i];
                // Every header is stripped of trailing spaces and arrows first, so repeated calls
                // never stack arrows; a header whose own text ends in a space or arrow loses those
                // too.
                string text = header.Text.TrimEnd(' ', '▲', '▼');
                // An index out of range, or None, leaves every header without an arrow.
                if (i == columnIndex && order != SortOrder.None)
                {
                    text += order == SortOrder.Ascending ? " ▲" : " ▼";
                }
                header.Text = text;
            }
        }
    }

    /// <summary>Raises MouseEnter when the pointer enters any of the watched controls.</summary>
    public class ControlWatcher
    {
        private readonly List<Control> mControls = new List<Control>();
        private bool mListening;
        public event EventHandler MouseEnter;

        public void AddControl(Control control)
        {
            // After StartListening a control is subscribed at once. Adding the same control twice
            // subscribes it twice, so MouseEnter then fires twice.
            mControls.Add(control);
            if (mListening)
            {
                control.MouseEnter += OnMouseEnter;
            }
        }

        public void StartListening()
        {
            // Returns early so a second call cannot subscribe the controls again.
            if (mListening)
            {
                return;
            }
            mListening = true;
            foreach (var control in mControls)
            {
                control.MouseEnter += OnMouseEnter;
            }
        }

        private void OnMouseEnter(object sender, EventArgs e)
        {
            MouseEnter?.Invoke(sender, e);
        }
    }

    /// <summary>A small tooltip window that stays open while the pointer is on it.</summary>
    public class ToolTipEx : Form
    {
        public object mObject;
        private readonly Label mLabel = new Label { AutoSize = true, Padding = new Padding(4) };
        private readonly Timer mHideTimer = new Timer();

        public ToolTipEx()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            BackColor = SystemColors.Info;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            TopMost = true;
            Controls.Add(mLabel);
            mHideTimer.Tick += (s, e) => { mHideTimer.Stop(); Hide(); };
        }

        /// <summary>
        /// Showing the tooltip does not take focus from the window under it.
        /// </summary>
        protected override bool ShowWithoutActivation => true;

        public void Show(Control owner, string text, Point location)
        {
            mObject = owner;
            mLabel.Text = text;
            // location is in the owner's client coordinates and is converted to screen ones; with
            // no owner it is taken as a screen position.
            Location = owner != null ? owner.PointToScreen(location) : location;
            Show();
        }

        /// <summary>Hides the tooltip, at once or after the given delay.</summary>
        public void Hide(Control owner, bool immediately, int delay)
        {
            // A delay of 0 or less hides at once, like immediately; owner is not used.
            if (immediately || delay <= 0)
            {
                mHideTimer.Stop();
                Hide();
                return;
            }
            // Otherwise the timer hides the window once after delay milliseconds, and its tick
            // stops it.
            mHideTimer.Interval = delay;
            mHideTimer.Start();
        }
    }
}
