using System.Windows.Forms;

namespace TailExpert
{
    /// <summary>Picks a column (or a regular expression) of a tab to plot; OK adds the plot rule to the tab's plotter.</summary>
    public class GraphWizardForm : DialogForm
    {
        private readonly ExtendedTabPage mTab;
        private readonly ComboBox mColumn = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
        private readonly TextBox mRegEx = new TextBox { Width = 200 };
        private readonly TextBox mName = new TextBox { Width = 200, Text = "Plot" };

        public GraphWizardForm(ExtendedTabPage tab) : base("Graph wizard")
        {
            mTab = tab;
            Row("Name", mName);
            Row("Column", mColumn);
            Row("or RegEx", mRegEx);
            AddButtons();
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

        /// <summary>The rule: the regex as given, or one that takes the first number of the chosen column.</summary>
        private void AddPlotRule()
        {
            if (mTab == null || string.IsNullOrEmpty(mName.Text) || (string.IsNullOrEmpty(mRegEx.Text) && string.IsNullOrEmpty(mColumn.Text)))
            {
                return;
            }
            PlotForm.AddSetting(mTab, new Preferences.PlotSettings
            {
                mName = mName.Text,
                mRegEx = string.IsNullOrEmpty(mRegEx.Text) ? @"([-+]?\d+(?:\.\d+)?)" : mRegEx.Text,
                mColumn = string.IsNullOrEmpty(mRegEx.Text) ? mColumn.Text : string.Empty
            });
            MTailForm.This.RefreshActiveTab();
        }
    }
}
