using System.Drawing;
using System.Windows.Forms;

namespace TailExpert
{
    /// <summary>Picks a column (or a regular expression) of a tab to plot; OK adds the plot rule to the tab's plotter.</summary>
    public class GraphWizardForm : Form
    {
        private readonly ExtendedTabPage mTab;
        private readonly ComboBox mColumn = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
        private readonly TextBox mRegEx = new TextBox { Width = 200 };
        private readonly TextBox mName = new TextBox { Width = 200, Text = "Plot" };

        public GraphWizardForm(ExtendedTabPage tab)
        {
            mTab = tab;
            Text = "Graph wizard";
            ClientSize = new Size(360, 170);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2 };
            layout.Controls.Add(new Label { Text = "Name", AutoSize = true });
            layout.Controls.Add(mName);
            layout.Controls.Add(new Label { Text = "Column", AutoSize = true });
            layout.Controls.Add(mColumn);
            layout.Controls.Add(new Label { Text = "or RegEx", AutoSize = true });
            layout.Controls.Add(mRegEx);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            layout.Controls.Add(ok);
            layout.Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(layout);
            if (tab?._mLogPanel._mlistview != null)
            {
                foreach (ColumnHeader c in tab._mLogPanel._mlistview.Columns)
                {
                    if (!string.IsNullOrEmpty(c.Text))
                    {
                        mColumn.Items.Add(c.Text);
                    }
                }
            }
            FormClosing += (s, e) => { if (DialogResult == DialogResult.OK) { AddPlotRule(); } };
        }

        public string PlotName { get { return mName.Text; } set { mName.Text = value; } }
        public string Column { get { return mColumn.Text; } set { mColumn.SelectedItem = value; } }
        public string RegEx { get { return mRegEx.Text; } set { mRegEx.Text = value; } }

        /// <summary>The rule: the regex as given, or one that takes the first number of the chosen column.</summary>
        public void AddPlotRule()
        {
            if (mTab == null || string.IsNullOrEmpty(mName.Text) || (string.IsNullOrEmpty(mRegEx.Text) && string.IsNullOrEmpty(mColumn.Text)))
            {
                return;
            }
            if (!Preferences.Instance.mPlotProperties.TryGetValue(mTab, out var properties))
            {
                properties = new Preferences.PlotProperties();
                Preferences.Instance.mPlotProperties[mTab] = properties;
            }
            properties.mPlotSettings[mName.Text] = new Preferences.PlotSettings
            {
                mName = mName.Text,
                mRegEx = string.IsNullOrEmpty(mRegEx.Text) ? @"([-+]?\d+(?:\.\d+)?)" : mRegEx.Text,
                mColumn = string.IsNullOrEmpty(mRegEx.Text) ? mColumn.Text : string.Empty
            };
            MTailForm.This.ReloadListview(mTab);
            MTailForm.This.RefreshActiveTab();
        }
    }
}
