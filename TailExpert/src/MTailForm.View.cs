using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace TailExpert
{
    /// <summary>The View menu's options on the active tab; each shows the tab's history anew.</summary>
    public partial class MTailForm
    {
        private void showHexAsciiToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var tab = MActivatedTab;
            if (tab == null)
            {
                return;
            }
            tab._mLogPanel._mPrintHex = !tab._mLogPanel._mPrintHex;
            showHexAsciiToolStripMenuItem.Checked = tab._mLogPanel._mPrintHex;
            ReloadListview(tab);
        }

        /// <summary>Newest line first, or oldest first again.</summary>
        private void reverseOrderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var tab = MActivatedTab;
            if (tab == null)
            {
                return;
            }
            tab._mLogPanel._mTabProperties.mReverseOrder = !tab._mLogPanel._mTabProperties.mReverseOrder;
            tab._mLogPanel._mLogText.Reverse();
            ReloadListview(tab);
            RefreshActiveTab();
        }

        /// <summary>Shifts the tab's time stamps by the offset entered; the tab shows its Δt mark while one is set.</summary>
        private void addTimestampOffsetToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var tab = MActivatedTab;
            if (tab == null)
            {
                return;
            }
            var format = tab._mLogPanel._mTabProperties.mLogFormat;
            using (var dialog = new TextInputDialog("Time stamp offset", "Offset ([-]hh:mm:ss.fff)", format.mTimeStampDelta.ToString()))
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                if (!TimeSpan.TryParse(dialog.Value, CultureInfo.InvariantCulture, out var offset))
                {
                    MessageBox.Show("Not a time span: " + dialog.Value, "Time stamp offset", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                SetTimeStampOffset(tab, offset);
            }
        }

        public void SetTimeStampOffset(ExtendedTabPage tab, TimeSpan offset)
        {
            tab._mLogPanel._mTabProperties.mLogFormat.mTimeStampDelta = offset;
            ReloadListview(tab);
            tab.Parent?.Invalidate();
        }

        /// <summary>Shows only the lines whose time stamp lies between the from and to entered, or all again.</summary>
        private void filterOnDateTimeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var tab = MActivatedTab;
            if (tab == null)
            {
                return;
            }
            var filters = tab._mLogPanel._mTabProperties.mDateTimeFilter;
            var current = filters.FirstOrDefault();
            using (var dialog = new DateTimeFilterForm(current))
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                filters.Clear();
                filters.Add(dialog.Filter);
            }
            ReloadListview(tab);
            RefreshActiveTab();
        }

        /// <summary>Picks the lowest level of the lines shown.</summary>
        private void selectMinVisibleLogLevelToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var tab = MActivatedTab;
            if (tab == null)
            {
                return;
            }
            var format = tab._mLogPanel._mTabProperties.mLogFormat;
            using (var dialog = new LevelForm(format))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    SetMinimumLevel(tab, dialog.Level);
                }
            }
        }

        public void SetMinimumLevel(ExtendedTabPage tab, Preferences.eLogLevel level)
        {
            tab._mLogPanel._mTabProperties.mLogFormat.mActiveLogLevel = level;
            ReloadListview(tab);
            UpdateLevelToolStripMenu(tab, level);
        }

        /// <summary>The selected line's own text becomes a group condition: the lines holding it are marked as group lines.</summary>
        private void groupSubToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var tab = MActivatedTab;
            var lv = tab?._mLogPanel._mlistview;
            if (lv == null || lv.SelectedIndices.Count == 0)
            {
                return;
            }
            var selected = lv._mItemsCache[lv.SelectedIndices[0]];
            string condition = LineTexts(tab).TryGetValue(((ItemProperties)selected.Tag).mKey, out var own) ? own : Item2Text(selected);
            var conditions = tab._mLogPanel._mTabProperties.mGroupConditions;
            if (!conditions.Remove(condition))
            {
                conditions.Add(condition);
            }
            regroupCurrentLogToolStripMenuItem_Click(sender, e);
        }

        private void regroupCurrentLogToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var tab = MActivatedTab;
            if (tab == null)
            {
                return;
            }
            tab._mLogPanel._mGroupProperties.Clear();
            foreach (var item in tab._mLogPanel._mlistview._mItemsCache)
            {
                ((ItemProperties)item.Tag).bGroup = false;
            }
            RunAutoGroup(tab, 0, tab._mLogPanel._mlistview);
            tab._mLogPanel._mlistview.Invalidate();
            RefreshActiveTab();
        }

        /// <summary>Brings back the lines removed from the view, in the order the history shows them.</summary>
        private void unHideHiddenLoglinesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var tab = MActivatedTab;
            if (tab == null)
            {
                return;
            }
            var lv = tab._mLogPanel._mlistview;
            lv._mItemsCache.AddRange(lv._mHiddenItems);
            lv._mHiddenItems.Clear();
            // The history is kept in the shown order (reversed with the view), a merged tab's sources as they came.
            var position = new Dictionary<string, int>();
            for (int index = 0; index < tab._mLogPanel._mLogText.Count; index++)
            {
                position[tab._mLogPanel._mLogText[index].Key] = index;
            }
            var ordered = lv._mItemsCache.OrderBy(i => position.TryGetValue(((ItemProperties)i.Tag).mKey, out var index) ? index : -1).ToList();
            lv._mItemsCache.Clear();
            lv._mItemsCache.AddRange(ordered);
            lv.SetVirtualListSize(lv._mItemsCache.Count);
            lv.Invalidate();
            RefreshActiveTab();
        }
    }
}
