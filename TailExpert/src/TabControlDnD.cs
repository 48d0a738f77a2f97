/*
 * Extends a flat tab control so that tab headers act as drag handles and carry a small close glyph
 * and a time-offset badge. A left press records the tab under the cursor, and dragging it starts a
 * move drag. OnDragOver either swaps the dragged tab live with the hovered header in the same
 * control or accepts a tab from another control, and OnDragDrop reparents it. Mouse move and hover
 * redraw the close glyph straight onto the parent's surface and set the tooltip from where the
 * cursor sits. Closing a tab, collapsing the split container and cleaning up empty panels are left
 * to subscribers of the three events.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Serialization;

using FlatTabControl;
using log4net;

namespace TailExpert
{
    /// <summary>
    /// Every page is cast to ExtendedTabPage, so the control expects to hold only pages of that
    /// type; a page of any other type makes the casts throw.
    /// </summary>
    public class TabControlDnD : FlatTabControl.FlatTabControl
    {
        /// <summary>
        /// A single logger for the class, named after the declaring type, records exceptions caught
        /// in the mouse handlers.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        //we use this variable to manage the close button and the DnD
        private TabPage predraggedTab = null;

        //Set so the contex menu don't show up if the mouse is not on h Tab button
        private bool _mMouseOnCloseButton = false;

        //Prevents from flickering during tabs switching
        const int WM_NCHITTEST = 0x84;
        /// <summary>
        /// These are hit-test codes returned for WM_NCHITTEST; WndProc replaces the first with the
        /// second.
        /// </summary>
        const int HTTRANSPARENT = -1;
        const int HTCLIENT = 0x1;
        const int TCM_FIRST = 0x1300;
        const int TCM_SETCURSEL = TCM_FIRST + 0x0C;

        //this variable indicate the side where the FlatTab is placed
        public Preferences.Side side;

        /// <summary>
        /// The three SendMessage overloads differ only in parameter types; the call in
        /// OnHandleCreated binds to the one taking IntPtr for both wParam and lParam.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern Int32 SendMessage(IntPtr hWnd, int uMsg, int wParam, IntPtr lParam);
        [DllImport("User32.dll")]
        private static extern Int32 SendMessage(IntPtr hWnd, int uMsg, int wParam, int lParam);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wp, IntPtr lp);



        /// <summary>
        /// Constructor
        /// </summary>
        public TabControlDnD() : base()
        {
            // Enables drag and drop to the tab control
            AllowDrop = true;
            // Tabs stay in a single row and each header is sized to its text, so GetTabRect gives
            // the header geometry that the close and time hit areas are built from.
            Multiline = false;
            SizeMode = TabSizeMode.Normal;

            //turn on double-buffering for smoother drawing.
            SetStyle(ControlStyles.UserPaint, true);
            // Together with UserPaint, these make every paint happen once, inside WM_PAINT, into
            // an off-screen buffer, instead of an erase followed by a paint.
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);

            //If true, the control's bits are resized whenever the control is resized.  
            //        If control's bits are not resized, the bits are aligned to the upper-left corner 
            //       of the control and no additional drawing is performed.
            SetStyle(ControlStyles.ResizeRedraw, true);
        }


        /// <summary>
        /// Init TabControl
        /// </summary>
        /// <param name="e"></param>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // This message must wait until the native handle exists, which is why it follows
            // base.OnHandleCreated; the values are passed as given.
            SendMessage(this.Handle, TCM_FIRST + 49, (IntPtr)0, (IntPtr)160);
        }

        /// <summary>
        /// Prevents from flickering during tabs switching
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m)
        {
            // The base control answers the hit test first, and its result is then adjusted.
            base.WndProc(ref m);
            if (m.Msg == WM_NCHITTEST)
            {
                // A transparent result would send the mouse message through to the window
                // underneath. Reporting client area keeps hover, move and drag messages on this
                // control.
                if ((int)m.Result == HTTRANSPARENT)
                    m.Result = (IntPtr)HTCLIENT;
            }
        }

        /// <summary>
        ///  On mouse dow event, the function verifies the hit in the tabs. 
        /// </summary>
        /// <param name="e">Event</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // The press point is stored only; none of the handlers here reads it back.
            this.mMouseDownPoint = e.Location;

            // The press is taken as the possible start of a drag. getPointedTab reads the live
            // cursor position, so this is the tab under the pointer, or null if the press lands
            // outside every header.
            predraggedTab = getPointedTab();

            // With no selected tab there is no close button to test, and base.OnMouseDown is
            // skipped too.
            if (null == this.SelectedTab)
                return;

            ExtendedTabPage tabPage = (ExtendedTabPage)GetTabPageFromXy(e.X, e.Y);

            Rectangle r = ((TabControl)SelectedTab.Parent).GetTabRect(SelectedIndex);
            // The close button is a 16x16 square hanging off the right edge of the header. For a
            // header with Right=120 and Top=0 it covers x 106 to 121 and y 2 to 17.
            Rectangle closeButton = new Rectangle(r.Right - 14, r.Top + 2, 16, 16);
                        

            // Only the selected tab's close button closes anything. Pressing the X of an
            // unselected tab falls through to base, which selects that tab instead.
            if (tabPage == SelectedTab && closeButton.Contains(e.Location))
                CloseTab(tabPage);


            base.OnMouseDown(e);
        }

        Point mMouseDownPoint;
        /// <summary>
        /// CloseTab is raised from OnMouseDown with the tab whose close button was pressed; this
        /// control does not remove the page itself.
        /// </summary>
        public delegate void GetCloseTabEventHandler(ExtendedTabPage tab);
        public event GetCloseTabEventHandler CloseTab;
        /// <summary>
        /// CollapseSplitContainer is raised with false just before a drag begins.
        /// </summary>
        public delegate void GetCollapseSplitContainerEventHandler(bool collapse);
        public event GetCollapseSplitContainerEventHandler CollapseSplitContainer;

        /// <summary>
        /// CloseEmptyTabCtrlPanel is raised after a drag session ends and after a successful drop,
        /// so subscribers can remove a panel whose last tab moved away.
        /// </summary>
        public delegate void GetCloseEmptyTabCtrlPanelEventHandler();
        public event GetCloseEmptyTabCtrlPanelEventHandler CloseEmptyTabCtrlPanel;

        /// <summary>
        /// Restore the default cursor
        /// </summary>
        /// <param name="e">MouseEventArgs</param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            //Disables any previous drag session
            this.Cursor = Cursors.Default;
        }

        protected override void OnMouseHover(EventArgs e)
        {
            try
            {
                // MousePosition is in screen coordinates; it is converted to client coordinates
                // through a 1x1 rectangle so it can be compared with GetTabRect results.
                Rectangle ApplicationPoint = this.RectangleToClient(new Rectangle(MousePosition.X, MousePosition.Y, 1, 1));
                ExtendedTabPage tabPage = (ExtendedTabPage)GetTabPageFromXy(ApplicationPoint.X, ApplicationPoint.Y);

                if (null != tabPage)
                {
                    Rectangle r = ( (TabControl) tabPage.Parent).GetTabRect( ((TabControl)tabPage.Parent).TabPages.IndexOf(tabPage));
                    Rectangle closeButton = new Rectangle(r.Right - 14, r.Top + 2, 16, 16);
                    // The time hit area covers the lower-left corner of the header, where OnPaint
                    // draws the badge.
                    Rectangle timeButton  = new Rectangle(r.Left  + 4, r.Top + 12, 14, 14);

                    //create a graphic object to paint non-standard tabs label
                    Graphics g = tabPage.Parent.CreateGraphics();
                    // Clipping to the close square keeps the redrawn glyph from spilling onto the
                    // tab text.
                    g.Clip = new Region(closeButton);
                    Pen p = new Pen(Color.Black);

                    if (closeButton.Contains(ApplicationPoint.Location))
                    {
                        // A 2-pixel pen over the close square and a 1-pixel pen elsewhere give the
                        // X a hover highlight. The lines go from (Right-12, Top+12) to (Right-4,
                        // Top+4) and back across.
                        p.Width = 2;

                        g.DrawLine(p, new Point(r.Right - 12, (r.Top + 12)), new Point((r.Right - 4), (r.Top + 4)));
                        g.DrawLine(p, new Point(r.Right - 12, (r.Top + 4 )), new Point((r.Right - 4), (r.Top + 12)));
                        tabPage.ToolTipText = "Close Tab";
                    }
                    else if (timeButton.Contains(ApplicationPoint.Location))
                    {
                        // The offset tooltip is set only when the tab has properties and a nonzero
                        // delta; otherwise the tooltip keeps whatever text it last had.
                        if (tabPage._mLogPanel._mTabProperties != null)
                        {
                            if (!tabPage._mLogPanel._mTabProperties.mLogFormat.mTimeStampDelta.Equals(new TimeSpan(0)))
                            {
                                tabPage.ToolTipText = "Timestamp offset = " + tabPage._mLogPanel._mTabProperties.mLogFormat.mTimeStampDelta.ToString();
                            }
                        }
                    }
                    else
                    {
                        p.Width = 1;

                        g.DrawLine(p, new Point(r.Right - 12, (r.Top + 12)), new Point((r.Right - 4), (r.Top + 4)));
                        g.DrawLine(p, new Point(r.Right - 12, (r.Top + 4)), new Point((r.Right - 4), (r.Top + 12)));
                        tabPage.ToolTipText = tabPage._mLogPanel._mToolTipText;
                    }

                    p.Dispose();
                    g.Dispose();
                }


                this.Cursor = Cursors.Default;
            }
            catch(Exception ex)
            {
                // Any failure while hit-testing or drawing is logged, and base.OnMouseHover still
                // runs.
                log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
            }
          
            base.OnMouseHover(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            try
            {
                ExtendedTabPage tabPage = (ExtendedTabPage)GetTabPageFromXy(e.X, e.Y);

                // Holding the left button turns movement into a drag attempt; without it, the same
                // glyph and tooltip handling as in OnMouseHover runs, using the event's client
                // coordinates.
                if (e.Button == MouseButtons.Left)
                {
                    if (null != predraggedTab)
                    {
                        if (null != tabPage)
                        {
                            // Compare tails are never dragged, so their tab stays where it is.
                            if (((ExtendedTabPage)predraggedTab)._mLogPanel._mTailType != TailType.COMPARE_TAIL)
                            {
                                CollapseSplitContainer(false);
                                // DoDragDrop does not return until the drop completes or is
                                // cancelled. CloseEmptyTabCtrlPanel therefore runs only after the
                                // tab may already have left this control.
                                DoDragDrop(predraggedTab, DragDropEffects.Move);
                                CloseEmptyTabCtrlPanel();
                            }
                        }
                    }

                }
                else
                {
                    if (null != tabPage)
                    {
                        Rectangle r = ((TabControl)tabPage.Parent).GetTabRect(((TabControl)tabPage.Parent).TabPages.IndexOf(tabPage));
                        Rectangle closeButton = new Rectangle(r.Right - 14, r.Top + 2, 16, 16);
                        Rectangle timeButton  = new Rectangle(r.Left  + 4, r.Top + 12, 14, 14);

                        //create a graphic object to paint non-standard tabs label
                        Graphics g = tabPage.Parent.CreateGraphics();
                        g.Clip = new Region(closeButton);
                        Pen p = new Pen(Color.Black);

                        if (closeButton.Contains(e.Location))
                        {
                            p.Width = 2;

                            g.DrawLine(p, new Point(r.Right - 12, (r.Top + 12)), new Point((r.Right - 4), (r.Top + 4)));
                            g.DrawLine(p, new Point(r.Right - 12, (r.Top + 4)), new Point((r.Right - 4), (r.Top + 12)));
                            tabPage.ToolTipText = "Close Tab";
                        }
                        else if (timeButton.Contains(e.Location))
                        {
                            if (tabPage._mLogPanel._mTabProperties != null)
                            {
                                if (!tabPage._mLogPanel._mTabProperties.mLogFormat.mTimeStampDelta.Equals(new TimeSpan(0)))
                                {
                                    tabPage.ToolTipText = "Timestamp offset = " + tabPage._mLogPanel._mTabProperties.mLogFormat.mTimeStampDelta.ToString();
                                }
                            }
                        }
                        else
                        {
                            p.Width = 1;

                            g.DrawLine(p, new Point(r.Right - 12, (r.Top + 12)), new Point((r.Right - 4), (r.Top + 4)));
                            g.DrawLine(p, new Point(r.Right - 12, (r.Top + 4)), new Point((r.Right - 4), (r.Top + 12)));
                            tabPage.ToolTipText = tabPage._mLogPanel._mToolTipText;
                        }
                   
                        p.Dispose();
                        g.Dispose();
                    }


                    this.Cursor = Cursors.Default;
                }
              
            }
            catch (Exception ex)
            {
                // As in OnMouseHover, exceptions are logged and base.OnMouseMove is still called.
                log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
            }

            // Endings
            base.OnMouseMove(e);
        }


        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            // The page is read back by type from the drag data, so a drag carrying anything else
            // yields null and takes the refusal branch.
            ExtendedTabPage tab = (ExtendedTabPage)drgevent.Data.GetData(typeof(ExtendedTabPage));
            if ((null != tab) && (tab._mLogPanel._mTailType != TailType.COMPARE_TAIL))
            {
                // Various user control (RichTextBox, DataGridView ecc.) doesn't respond to
                // the call -tabPage.BeginInvoke(new ProcessFileDelegate(processFile), new object[] { sourceFile })-
                // properly. So we move here the actions on tabs, the only remaining code is for
                // DragDrop
                // https://microsoft.public.dotnet.framework.windowsforms.controls.narkive.com/UEn0JQNl/ref-204005-what-does-dragdrop-do-when-drag-to-
                // https://microsoft.public.dotnet.framework.windowsforms.controls.narkive.com/3QJZaWqp/druffdrop
                // https://microsoft.public.dotnet.framework.windowsforms.controls.narkive.com/bBv2j0Ul/mouse-events-while-in-dragdrop-eventargs
                // https://microsoft.public.dotnet.framework.windowsforms.controls.narkive.com/UEn0JQNl/ref-204005-how-to-avoid-control-get-into-modal-state-by-application-doevents
                // https://stackoverflow.com/questions/57207613/application-fiber-pump-winforms-execute-async-function-in-same-fiber-backgroun
                // https://stackoverflow.com/questions/37643828/dragdrop-elicits-inconsistent-view-of-asynchronous-work-in-progress-code-in-win
                if (tab.Parent != this)
                    tab.Parent = this;

                CloseEmptyTabCtrlPanel();
                // Clearing the pending tab ends the drag, so a later OnDragOver does not treat a
                // new drag as a reorder.
                predraggedTab = null;
            }
            else
            {
                Cursor = Cursors.No;
            }

            base.OnDragDrop(drgevent);
        }

        protected override void OnDragOver(DragEventArgs drgevent)
        {
            ExtendedTabPage tab = (ExtendedTabPage)drgevent.Data.GetData(typeof(ExtendedTabPage));
            ExtendedTabPage pointedTab = getPointedTab();
            // A match with predraggedTab means the drag started in this control, so hovering
            // another header reorders live. A tab coming from another control is only accepted for
            // a move and is placed by OnDragDrop.
            if ((tab == predraggedTab) && (pointedTab != null))
            {
                drgevent.Effect = DragDropEffects.Move;

                // Swapping on every DragOver makes the dragged tab follow the cursor from header
                // to header; once it sits under the cursor, pointedTab equals tab and no further
                // swap happens.
                if ((pointedTab != tab) && (tab != null))
                    swapTabPages(tab, pointedTab);
            }
            else if ((tab != null) && (tab.Parent != this))
            {
                drgevent.Effect = DragDropEffects.Move;
            }

            base.OnDragOver(drgevent);
        }

        //to show in the tab the time shift set in Settings
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // Every tab with a time offset gets the badge in its own header; a zero offset draws
            // no badge.
            for (int i = 0; i < TabPages.Count; i++)
            {
                ExtendedTabPage tabPage = TabPages[i] as ExtendedTabPage;

                if (null == tabPage || null == tabPage._mLogPanel._mTabProperties)
                {
                    continue;
                }

                // CompareTo returns zero only for a delta equal to TimeSpan zero, so negative
                // offsets also get a badge.
                if (0 != tabPage._mLogPanel._mTabProperties.mLogFormat.mTimeStampDelta.CompareTo(new TimeSpan(0)))
                {
                    Rectangle r = GetTabRect(i);

                    Font   f = new Font(tabPage.Font.FontFamily, 7f, FontStyle.Regular);
                    // The 12x11 black box at (Left+5, Top+13) falls inside the time hit area at
                    // (Left+4, Top+12) used by the mouse handlers, so hovering the badge shows the
                    // offset tooltip.
                    e.Graphics.FillRectangle(new SolidBrush(Color.Black), r.Left + 5, r.Top + 13, 12, 11);
                    e.Graphics.DrawString("Δt", f, new SolidBrush(Color.White), r.Left + 4, r.Top + 12);
                }
            }
        }


        private ExtendedTabPage getPointedTab()
        {
            for (int index = 0; index < TabPages.Count; index++)
            {
                // The live cursor is used rather than event coordinates, which lets drag events,
                // whose coordinates are in screen space, share this test.
                if (GetTabRect(index).Contains(PointToClient(Cursor.Position)))
                    return (ExtendedTabPage)TabPages[index];
            }
            return null;
        }


        /// <summary>
        /// Both pages exchange positions in TabPages, and the selection follows the page that was
        /// selected.
        /// </summary>
        private void swapTabPages(TabPage src, TabPage dst)
        {
            int srcIndex = TabPages.IndexOf(src);
            int dstIndex = TabPages.IndexOf(dst);

            // If either page is not in this control's collection, nothing changes.
            if (srcIndex < 0 || dstIndex < 0)
                return;

            TabPages[dstIndex] = src;
            TabPages[srcIndex] = dst;

            // Example: src at 0, dst at 2, selected index 0. After the swap src sits at 2, so the
            // selection moves to 2 and the same page stays selected.
            if (SelectedIndex == srcIndex)
                SelectedIndex = dstIndex;
            else if (SelectedIndex == dstIndex)
                SelectedIndex = srcIndex;

            // Refresh repaints at once, so headers and badges show the new order while the drag is
            // still running.
            Refresh();
        }

        /// <summary>
        /// The x and y values are client coordinates. The first header containing them wins,
        /// scanning from index 0, and null means the point is outside every header.
        /// </summary>
        private TabPage GetTabPageFromXy(int x, int y)
        {
            for (int index = 0; index < TabPages.Count; index++)
            {
                if (GetTabRect(index).Contains(x, y))
                {
                    return TabPages[index];
                }
            }
            return null;
        }

    }
}
