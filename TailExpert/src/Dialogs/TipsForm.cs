/*
 * Shows the Tips array one entry at a time; Next steps through them, wrapping to the first after
 * the last, and Close ends the dialog.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TailExpert
{
    /// <summary>Short tips on the program's own commands, one at a time, with Next and Close.</summary>
    public class TipsForm : DialogForm
    {
        public static readonly string[] Tips =
        {
            "File > Open... opens one or more log files, each in its own tab. You can also drop files on a log view.",
            "The Pause button stops the view; lines that arrive meanwhile are shown when you continue.",
            "The Filter page keeps only the lines that match its active rules; Notify colours them, Translate replaces text in them.",
            "Drag a tab to the other pane to see two logs side by side.",
            "Edit > Go to line jumps to a line number; bookmarks and notes keep lines you want to find again.",
            "Tabs > Merge shows several logs in one tab, each line marked with its source.",
            "The Guard page warns you when an expected line has not arrived in time."
        };

        private readonly Label mTip = new Label { Dock = DockStyle.Fill, Padding = new Padding(10) };
        private int mIndex;

        public TipsForm() : base("Tips")
        {
            // Turns off DialogForm's auto size so the fixed client area gives the filling tip
            // label room to wrap its text.
            AutoSize = false;
            ClientSize = new Size(420, 160);
            var bar = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            var close = new Button { Text = "Close", DialogResult = DialogResult.Cancel };
            // Close is called as well so the button also closes the form when it is shown
            // modeless, where DialogResult alone would not.
            close.Click += (s, e) => Close();
            var next = new Button { Text = "Next" };
            next.Click += (s, e) => ShowTip(mIndex + 1);
            bar.Controls.Add(close);
            bar.Controls.Add(next);
            // The label is added before the bar so docking gives the bar its bottom strip first
            // and the label fills the rest.
            Controls.Add(mTip);
            Controls.Add(bar);
            CancelButton = close;
            ShowTip(0);
        }

        public void ShowTip(int index)
        {
            // Wraps with modulo: with seven tips, index 7 shows tip 0. The index must not be
            // negative, since C# keeps the sign in %.
            mIndex = index % Tips.Length;
            mTip.Text = Tips[mIndex];
        }
    }
}
