/*
 * Builds a one-button message box on DialogForm and shows it modally, optionally with a Forms
 * timer that closes it unattended. The timer starts on Shown, so the delay counts from when the
 * box appears, and it is disposed when the form closes.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TailExpert
{
    /// <summary>A message box that closes itself after the given time (0: when the user closes it).</summary>
    public static class MessageBoxEx
    {
        private static Form Create(string caption, string text, int milliseconds, FormStartPosition position)
        {
            var form = new DialogForm(caption ?? string.Empty) { StartPosition = position, ShowInTaskbar = false, MinimumSize = new Size(240, 100) };
            var label = new Label { Text = text, AutoSize = true, Padding = new Padding(12), MaximumSize = new Size(600, 0) };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            form.Controls.Add(label);
            form.Controls.Add(ok);
            form.AcceptButton = ok;
            if (milliseconds > 0)
            {
                var timer = new Timer { Interval = milliseconds };
                // The tick stops the timer first so it closes the form only once; a modal form
                // closed this way returns DialogResult.Cancel rather than OK.
                timer.Tick += (s, e) => { timer.Stop(); form.Close(); };
                form.Shown += (s, e) => timer.Start();
                form.FormClosed += (s, e) => timer.Dispose();
            }
            return form;
        }

        public static DialogResult ShowDialog(string caption, string text, int milliseconds)
        {
            using (var form = Create(caption, text, milliseconds, FormStartPosition.CenterScreen))
            {
                return form.ShowDialog();
            }
        }

        /// <summary>As the compare's caller asks; the box has one OK button and no icon, whatever buttons and icon say.</summary>
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, FormStartPosition position, uint milliseconds)
        {
            // The uint is cast to int; with the default unchecked conversion a value above
            // int.MaxValue turns negative, and the box then waits for the user. Note that text
            // comes before caption here, unlike in ShowDialog.
            using (var form = Create(caption, text, (int)milliseconds, position))
            {
                return form.ShowDialog(owner);
            }
        }
    }
}
