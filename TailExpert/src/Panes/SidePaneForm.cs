using System.Drawing;
using System.Windows.Forms;

namespace TailExpert
{
    /// <summary>A pane hosted in a page of the config panel.</summary>
    public class SidePaneForm : Form
    {
        protected ExtendedTabPage mTab;
        protected ListView mList;
        /// <summary>Set while the list is filled, so its check handlers leave the rules alone.</summary>
        protected bool mFilling;

        public SidePaneForm()
        {
            TopLevel = false;
            FormBorderStyle = FormBorderStyle.None;
            Dock = DockStyle.Fill;
            ShowInTaskbar = false;
        }

        public void ClearAll()
        {
            mFilling = true;
            mList.Items.Clear();
            mFilling = false;
        }

        public void Enable(bool enable)
        {
            Enabled = enable;
        }

        protected static ListView CreateList(params string[] columns)
        {
            var list = new ListView { View = View.Details, FullRowSelect = true, Dock = DockStyle.Fill, HideSelection = false };
            foreach (var c in columns)
            {
                list.Columns.Add(c, 110);
            }
            return list;
        }

        protected static FlowLayoutPanel CreateBar()
        {
            return new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = true };
        }

        protected static Button CreateButton(string text, System.EventHandler click)
        {
            var b = new Button { Text = text, AutoSize = true };
            b.Click += click;
            return b;
        }

        /// <summary>Shows the tab's history again after its rules changed, unless "don't apply to history" is checked.</summary>
        protected void ReloadTab()
        {
            if (mTab != null && MTailForm.This != null && !MTailForm.This.DontApplyToHistory)
            {
                MTailForm.This.ReloadListview(mTab);
                MTailForm.This.RefreshActiveTab();
            }
        }
    }
}
