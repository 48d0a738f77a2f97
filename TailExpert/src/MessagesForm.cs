using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace TailExpert
{
    public partial class MessagesForm : Form
    {
        public ExtendedTabPage tab { set; get; }

        public MessagesForm()
        {
            InitializeComponent();
        }

        public void Enable(bool b)
        {
            listView.Enabled = b;
        }

        public void SetRightToLeft(bool rightToLeft)
        {
        }

        /// <summary>
        /// Add a message to the pesistant Message List
        /// </summary>
        /// <param name="tab"></param>
        /// <param name="message"></param>
        public void AddLine(ExtendedTabPage tab, string message)
        {
            // Remembered so the Clear Messages menu acts on the tab that last reported a message.
            this.tab = tab;

            /// add item to list
            if (tab._mLogPanel._mTabProperties.mMessages.Count > 99)
            {
                // Messages are kept newest first, so the last entry is the oldest. At 100 entries
                // it is dropped before the new one goes in at index 0, which holds the list at
                // 100.
                tab._mLogPanel._mTabProperties.mMessages.RemoveAt(tab._mLogPanel._mTabProperties.mMessages.Count - 1);
            }
            tab._mLogPanel._mTabProperties.mMessages.Insert(0, message);

            /// add item to listview
            listView.BeginUpdate();
            // The list view keeps the same 100-row cap and newest-first order as the stored list.
            if (listView.Items.Count > 99)
            {
                listView.Items.RemoveAt(listView.Items.Count - 1);
            }
            listView.Items.Insert(0, message);
            listView.EnsureVisible(0);
            listView.RedrawItems(0, 0, false);
            listView.EndUpdate();
        }

        /// <summary>
        /// Update Messages panel
        /// </summary>
        /// <param name="tab"></param>
        public void UpdateForm(ExtendedTabPage tab)
        {
            this.tab = tab;

            listView.BeginUpdate();
            listView.Items.Clear();

            /// add all items in list
            foreach (var s in tab._mLogPanel._mTabProperties.mMessages)
            {
                listView.Items.Add(s);
                // Each call scrolls further down, so the view ends on the last and oldest message.
                listView.EnsureVisible(listView.Items.Count - 1);
            }

            listView.EndUpdate();
        }

        /// <summary>
        /// Clear messages Listview
        /// </summary>
        public void Clear()
        {
            // Only the view is emptied. The tab's stored messages stay and come back on the next
            // UpdateForm.
            listView.Items.Clear();
            listView.Update();
        }

        private void listView_SizeChanged(object sender, System.EventArgs e)
        {
            listView.Columns[0].Width = this.Width - 4;
        }

        private void listView_MouseEnter(object sender, System.EventArgs e)
        {
            // Focus on hover lets the mouse wheel scroll the list without a click first.
            listView.Focus();
        }

        private void listView_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // Control.MousePosition is in screen coordinates, which is what Show takes here.
                contextMenuStrip1.Show(Control.MousePosition);
            }
        }

        private void clearMessagesToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            // No tab is known until AddLine or UpdateForm has run once.
            if (tab == null)
                return;

            // The stored list is cleared as well, so the messages do not return when UpdateForm
            // rebuilds the view.
            tab._mLogPanel._mTabProperties.mMessages.Clear();
            listView.Items.Clear();
        }

        /// <summary>
        /// Provides a container object that encapsulates a log entry.
        /// </summary>
        public class Entry
        {
            /// <summary>
            /// Entry class constructor, initializes the Tag and Message class parameters.
            /// </summary>
            /// <param name="tag">A string representing tags/tagline associated with a log data item.</param>
            /// <param name="message">A string representing informational message string about a log data item.</param>
            public Entry(string tag, string message)
            {
                Tag = tag;
                Message = message;
            }

            /// <summary>
            /// A string containing the associated log data tag.
            /// </summary>
            public string Tag { get; private set; }

            /// <summary>
            /// A string containing the associated log data informational message.
            /// </summary>
            public string Message { get; private set; }
        }
    }
}
