/*
 * Shows a small "Please wait..." tool window and signals through the given semaphore once it is on
 * screen, so a thread waiting on that semaphore goes on only after the window is visible.
 */
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace TailExpert
{
    /// <summary>A small "busy" window, run on its own thread; it releases the semaphore once shown.</summary>
    public class BusyDlg : Form
    {
        private readonly Semaphore mSema;

        public BusyDlg(MTailForm owner, Semaphore sema)
        {
            mSema = sema;
            Text = "Busy";
            ClientSize = new Size(220, 60);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            if (owner != null)
            {
                // Centres over the owner using outer sizes: an owner at Left 100 and Width 800,
                // with this form 240 wide, gives x = 100 + (800 - 240) / 2 = 380.
                Location = new Point(owner.Left + (owner.Width - Width) / 2, owner.Top + (owner.Height - Height) / 2);
            }
            Controls.Add(new Label { Text = "Please wait...", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
            Shown += (s, e) => mSema.Release();
        }
    }
}
