using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TailExpert
{
    public class ExtendedTabPage : TabPage
    {
        private bool mShowIcon = false;
        public string mId { get; set; }
        public LogPanel _mLogPanel;
        private System.Drawing.Drawing2D.GraphicsState gState;
        public bool _mIsClosing { get; set; }
        public int mRightFirst { get; set; }
        public int mLeftFirst { get; set; }

        public bool _mlockListviews { get; set; }

        public bool _mSynced { get; set; }

        public bool _mLinked { get; set; }


        public List<MTailForm.GraphResults> graphResults { get; set; }

        public Preferences.Side side { get; set; }

        public ExtendedTabPage _mLinkTab { get; set; }

        public List<ExtendedTabPage> _mParentTabs { get; set; }

        Timer _receivingIndicatorTimer = new Timer();
        Timer _disconnectIndicatorTimer = new Timer();



        /// <summary>
        /// This constructor sets only _mIsClosing. It creates no LogPanel and does not wire the
        /// timers.
        /// </summary>
        private ExtendedTabPage(string name) : base(name)
        {
            _mIsClosing = false;
        }


        public ExtendedTabPage(string filename, TailType tailType) : base(filename)
        {
            //
            // _mLogPanel
            //
            _mLogPanel = new LogPanel(filename, (tailType));

            // must add it to the control
            // so message loop routes messages to it
            // and other functions can call events at it
            Controls.Add(_mLogPanel);
            // The panel is shown as a borderless child filling the page, without its own caption
            // buttons, taskbar entry or icon.
            _mLogPanel.Dock = DockStyle.Fill;
            _mLogPanel.Visible = true;
            _mLogPanel.ControlBox = false;
            _mLogPanel.ShowInTaskbar = false;
            _mLogPanel.ShowIcon = false;
            _mLogPanel.TopMost = false;
            _mLogPanel.MinimizeBox = false;
            _mLogPanel.MaximizeBox = false;
            _mLogPanel.FormBorderStyle = FormBorderStyle.None;
            _mLogPanel.BringToFront();

            _mlockListviews = true;
            _mIsClosing = false;
            _mSynced = false;
            _mLinkTab = null;

            // we need to know a tab is receiving because there may not be 
            // any traffic on the line to cause the Invalidate to update the 
            // Left/Right panels
            //
            _receivingIndicatorTimer.Tick += new System.EventHandler(_receivingIndicatorTimer_Tick);
            _receivingIndicatorTimer.Interval = 250;
            // Setting Enabled and then calling Stop leaves the timer idle. Only the indicator
            // updates start it.
            _receivingIndicatorTimer.Enabled = true;
            _receivingIndicatorTimer.Stop();

            //
            // We also need to know if the tab is not connected
            //
            _disconnectIndicatorTimer.Tick += new System.EventHandler(_disconnectIndicatorTimer_Tick);
            _disconnectIndicatorTimer.Interval = 250;
            _disconnectIndicatorTimer.Enabled = true;
            _disconnectIndicatorTimer.Stop();

            mLeftFirst = 0;
            mRightFirst = 0;
        }

        /// <summary>
        /// The parent argument is not used here. Unlike the other public constructor, this one
        /// leaves the panel undocked with its form chrome untouched and does not set _mIsClosing.
        /// </summary>
        public ExtendedTabPage(ExtendedTabPage parent, string filename, TailType tailType) : base(filename)
        {
            //
            // _mLogPanel
            //
            this._mLogPanel = new LogPanel(filename, (tailType));

            // must add it to the control
            // so message loop routes messages to it
            // and other functions can call events at it
            this.Controls.Add(this._mLogPanel);
            _mlockListviews = true;
            _mSynced = false;
            _mLinkTab = null;

            // we need to know a tab is receiving because there may not be 
            // any traffic on the line to cause the Invalidate to update the 
            // Left/Right panels
            //
            _receivingIndicatorTimer.Tick += new System.EventHandler(_receivingIndicatorTimer_Tick);
            _receivingIndicatorTimer.Interval = 250;
            _receivingIndicatorTimer.Enabled = true;
            _receivingIndicatorTimer.Stop();

            //
            // We also need to know if the tab is not connected
            //
            _disconnectIndicatorTimer.Tick += new System.EventHandler(_disconnectIndicatorTimer_Tick);
            _disconnectIndicatorTimer.Interval = 250;
            _disconnectIndicatorTimer.Enabled = true;
            _disconnectIndicatorTimer.Stop();

            mLeftFirst = 0;
            mRightFirst = 0;
        }

        public bool IsClosing()
        {
            return (_mIsClosing);
        }

        //--------------------------------------------------------------------------------------
        //  NAME: UpdateTabReceivingIndicator
        //
        //  DESC: Draws a square on the tab header to show a receiving indicator.
        //        When set it is drawn red.  When reset it is painted in the tab's back color.
        //
        //  NOTES:
        //        this.BackColor - This is a little tidier for selected or not selected.  
        //        Selected just shows a panel color and not as gray
        //--------------------------------------------------------------------------------------
        public  void UpdateTabReceivingIndicator(bool status)
        {
            if (this.Parent == null)
            {
                return;
            }
            // Each call to Start restarts the 250 ms countdown, so a steady stream of data keeps
            // the mark lit. The tick handler clears it once data stops arriving.
            _receivingIndicatorTimer.Start();

            Graphics formGraphics = this.Parent.CreateGraphics();

            Rectangle r = ((TabControl)this.Parent).GetTabRect(((TabControl)this.Parent).TabPages.IndexOf(this));
            // The white 7x7 square at (3,3) and the red 5x5 square at (4,4) leave a one-pixel
            // white border around the red. The tick handler clears the same 7x7 area.
            formGraphics.FillRectangle(status ? new SolidBrush(Color.White) : new SolidBrush(this.BackColor), r.X + 3, r.Y + 3, 7, 7);
            formGraphics.FillRectangle(status ? new SolidBrush(Color.Red) : new SolidBrush(this.BackColor), r.X + 4, r.Y + 4, 5, 5);
            formGraphics.Dispose();
        }


        // Timer toggles image to show a warning.
        public void UpdateTabConnectedIndicator(bool status)
        {
            // The blink is stopped first, so any call, connected or not, ends a blink already
            // running. A disconnected call then starts it again.
            _disconnectIndicatorTimer.Stop();

            if (this.Parent == null)
            {
                return;
            }

            if (status == false)
            {
                // With a connected status the method goes on to paint over the icon area at once.
                // When disconnected, the blink takes over and the icon first appears on the first
                // tick, 250 ms later.
                _disconnectIndicatorTimer.Start();
                return;
            }

            if (this.Parent == null)
            {
                return;
            }

            // The parent is cast to TabControlDnD here and in both tick handlers.
            // UpdateTabReceivingIndicator casts it only to TabControl.
            Rectangle r = ((TabControlDnD)this.Parent).GetTabRect(((TabControlDnD)this.Parent).TabPages.IndexOf(this));
            Graphics formGraphics = this.Parent.CreateGraphics();
            Bitmap bmTransparent = new Bitmap(16, 16);
            using (Graphics gr = Graphics.FromImage(bmTransparent))
            {
                gr.FillRectangle(new SolidBrush(this.BackColor), 0, 0, bmTransparent.Width, bmTransparent.Height);
            }
            formGraphics.DrawImage(bmTransparent, new Point(r.X + 8, r.Y + 4));
            // Sets the flag back to false so the first tick of a later disconnect clears the area.
            mShowIcon = false;
        }

        public void UpdateTabTimeStampDeltaIndicator(bool status)
        {
            if (status == true)
            {
                // Unlike the other indicators this method does not check Parent for null. It
                // positions the badge from the page's Left and Top, not from GetTabRect.
                using (Graphics formGraphics = this.Parent.CreateGraphics())
                {
                    Font font = new Font(this.Font.FontFamily, 7, FontStyle.Italic);
                    // The black 12x11 box at (5,13) is the area that the false branch paints back
                    // over. The text is drawn one pixel up and left of the box.
                    formGraphics.FillRectangle(new SolidBrush(Color.Black), this.Left + 5, this.Top + 13, 12, 11);
                    formGraphics.DrawString("Δt", font, new SolidBrush(Color.White), this.Left + 4, this.Top + 12);
                }
            }
            else
            {
                using (Graphics formGraphics = this.Parent.CreateGraphics())
                {
                    formGraphics.FillRectangle(new SolidBrush(this.BackColor), this.Left + 5, this.Top + 13, 12, 11);
                }
            }
        }


        /// <summary>
        /// This timer is one-shot. It stops itself and paints the back colour over the 7x7 square,
        /// so the mark stays red only until 250 ms pass with no new data.
        /// </summary>
        void _receivingIndicatorTimer_Tick(object sender, System.EventArgs e)
        {
            Timer timer = (Timer)sender;
            timer.Stop();
            if (this.Parent == null)
            {
                return;
            }

            Graphics formGraphics = this.Parent.CreateGraphics();
            Rectangle r = ((TabControlDnD)this.Parent).GetTabRect(((TabControlDnD)this.Parent).TabPages.IndexOf(this));
            formGraphics.FillRectangle(new SolidBrush(this.BackColor), r.X + 3, r.Y + 3, 7, 7);
            formGraphics.Dispose();
        }

        void _disconnectIndicatorTimer_Tick(object sender, System.EventArgs e)
        {
            Timer timer = (Timer)sender;
            timer.Stop();
            if (this.Parent == null)
            {
                return;
            }


            // Runs every 250 ms while disconnected and alternates between drawing the disconnect
            // icon with a red slash and painting a 16x16 back-colour square over it, so the mark
            // blinks about twice a second. The timer is stopped during the paint and restarted
            // afterwards so ticks do not pile up. UpdateTabConnectedIndicator(true) stops the
            // timer.
            Rectangle r = ((TabControlDnD)this.Parent).GetTabRect(((TabControlDnD)this.Parent).TabPages.IndexOf(this));
            Graphics formGraphics = this.Parent.CreateGraphics();

            if (mShowIcon)
            {
                formGraphics.DrawImage(TailExpert.Properties.Resources.disconnect, new Point(r.X + 8, r.Y + 4));
                formGraphics.DrawLine(new Pen(Color.Red, 2), r.X + 21, r.Y + 6, r.X + 11, r.Y + 18);
            }
            else
            {
                Bitmap bmTransparent = new Bitmap(16, 16);
                using (Graphics gr = Graphics.FromImage(bmTransparent))
                {
                    gr.FillRectangle(new SolidBrush(this.BackColor), 0, 0, bmTransparent.Width, bmTransparent.Height);
                }
                formGraphics.DrawImage(bmTransparent, new Point(r.X + 8, r.Y + 4));
            }

            // The flag flips after each paint, so the next tick draws the other state. Painting
            // the icon sets it false, which means the next tick clears the icon.
            mShowIcon = !mShowIcon;
            formGraphics.Dispose();
            timer.Start();
        }
    }
}
