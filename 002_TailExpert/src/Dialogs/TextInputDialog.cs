using System.Drawing;
using System.Windows.Forms;

namespace TailExpert
{
    /// <summary>Asks for one line of text.</summary>
    public class TextInputDialog : Form
    {
        private readonly TextBox mText = new TextBox { Width = 360 };

        public TextInputDialog(string title, string label, string value)
        {
            Text = title;
            ClientSize = new Size(390, 90);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            var layout = new FlowLayoutPanel { Dock = DockStyle.Fill };
            layout.Controls.Add(new Label { Text = label, AutoSize = true });
            mText.Text = value;
            layout.Controls.Add(mText);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            layout.Controls.Add(ok);
            layout.Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(layout);
        }

        public string Value
        {
            get { return mText.Text; }
            set { mText.Text = value; }
        }
    }
}
