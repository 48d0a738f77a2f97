/*
 * Base for the small modal dialogs. Subclasses call Row once per field, in display order, and then
 * AddButtons, and the form sizes itself to that content. Rows and buttons share one two-column
 * table, which only the first Row call puts on the form, so a form that never calls Row shows none
 * of it.
 */
using System.Windows.Forms;

namespace TailExpert
{
    /// <summary>A small fixed dialog; its rows, when it has any, are labelled fields in two columns, then OK and Cancel.</summary>
    public class DialogForm : Form
    {
        protected readonly TableLayoutPanel mLayout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };

        public DialogForm(string title)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
        }

        protected void Row(string label, Control control)
        {
            if (mLayout.Parent == null)
            {
                Controls.Add(mLayout);
            }
            mLayout.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            mLayout.Controls.Add(control);
        }

        protected void AddButtons()
        {
            // The buttons fill the next table row, OK in the label column and Cancel beside it, so
            // AddButtons must follow the last Row; each closes a modal dialog with its
            // DialogResult, and Enter and Escape press them.
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            mLayout.Controls.Add(ok);
            mLayout.Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
