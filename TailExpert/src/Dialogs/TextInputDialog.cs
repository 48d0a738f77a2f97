/*
 * Asks for one line of text, pre-filled with the given value; Value reads the box as it stands, so
 * it is meant to be read after ShowDialog returns OK.
 */
using System.Windows.Forms;

namespace TailExpert
{
    /// <summary>Asks for one line of text.</summary>
    public class TextInputDialog : DialogForm
    {
        private readonly TextBox mText = new TextBox { Width = 360 };

        public TextInputDialog(string title, string label, string value) : base(title)
        {
            mText.Text = value;
            Row(label, mText);
            AddButtons();
        }

        public string Value
        {
            get { return mText.Text; }
        }
    }
}
