/*
 * Lists the guard events of one tab and lets the user add, remove and switch them on or off,
 * writing every change straight into the tab's guard properties. UpdateForm remembers the tab and
 * rebuilds the rows from its event dictionary, while UpdateGuardMsgs only rewrites the Remaining
 * cell of the events the engine reports. Every change to an event's active mark goes through
 * UpdateActive, which keeps the guard's own mActive equal to "any event active" and has the main
 * form recolour the tab. The inherited mFilling flag is set while rows are rebuilt, so the check
 * marks set then are not taken as user changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace TailExpert
{
    /// <summary>The guard pane: the guard events of the active tab (text expected, timeout, auto reset, active) with their remaining time.</summary>
    public class GuardForm : SidePaneForm
    {
        private readonly TextBox mName = new TextBox { Width = 200 };
        /// <summary>
        /// Timeout entry in whole seconds, from 1 up to 86400 (one day), starting at 10.
        /// </summary>
        private readonly NumericUpDown mSeconds = new NumericUpDown { Minimum = 1, Maximum = 86400, Value = 10, Width = 70 };
        private readonly CheckBox mAutoReset = new CheckBox { Text = "Auto reset", AutoSize = true, Checked = true };

        public GuardForm()
        {
            Name = "GuardForm";
            // The first column's text stays empty; its check box carries the event's active state.
            mList = CreateList("Active", "Text expected", "Timeout (s)", "Auto reset", "Remaining");
            mList.CheckBoxes = true;
            mList.ItemChecked += List_ItemChecked;
            var bar = CreateBar();
            bar.Controls.Add(new Label { Text = "Text expected", AutoSize = true });
            bar.Controls.Add(mName);
            bar.Controls.Add(new Label { Text = "Timeout (s)", AutoSize = true });
            bar.Controls.Add(mSeconds);
            bar.Controls.Add(mAutoReset);
            bar.Controls.Add(CreateButton("Add", (s, e) => AddEvent()));
            bar.Controls.Add(CreateButton("Remove", (s, e) => RemoveSelected()));
            Controls.Add(mList);
            Controls.Add(bar);
        }

        public void UpdateForm(ExtendedTabPage tab)
        {
            mTab = tab;
            mFilling = true;
            mList.Items.Clear();
            if (tab != null)
            {
                foreach (var ev in tab._mLogPanel._mTabProperties.mGuard.mEvents.Values)
                {
                    // The row's Name is the event's mGuid, which UpdateGuardMsgs uses to find the
                    // row again.
                    mList.Items.Add(new ListViewItem(new[] { string.Empty, ev.mName, ev.mTimeoutReload.TotalSeconds.ToString(), ev.mAutoReset.ToString(), Remaining(ev) }) { Tag = ev, Checked = ev.mActive, Name = ev.mGuid });
                }
            }
            mFilling = false;
        }

        /// <summary>
        /// Returns the time left until ev.mTimeout as hours, minutes and seconds, or "expired" once
        /// that moment has passed; a timeout 90 seconds ahead gives "00:01:30".
        /// </summary>
        private static string Remaining(Preferences.GuardEvent ev)
        {
            var left = ev.mTimeout - DateTime.Now;
            return left > TimeSpan.Zero ? left.ToString(@"hh\:mm\:ss") : "expired";
        }

        /// <summary>Shows the remaining time of the events the engine reports.</summary>
        public void UpdateGuardMsgs(ExtendedTabPage tab, List<KeyValuePair<string, Preferences.GuardEvent>> events)
        {
            // Reports for any tab other than the one shown are dropped, since the rows belong to
            // mTab.
            if (tab != mTab || events == null)
            {
                return;
            }
            foreach (var e in events)
            {
                // Looks the row up by Name, which is the event's mGuid; a key with no row gives
                // null and is skipped.
                var item = mList.Items[e.Key];
                if (item != null)
                {
                    item.SubItems[4].Text = Remaining(e.Value);
                }
            }
        }

        private void List_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            if (mFilling || mTab == null)
            {
                return;
            }
            var ev = (Preferences.GuardEvent)e.Item.Tag;
            ev.mActive = e.Item.Checked;
            // Switching an event on or off restarts its countdown from now with the full
            // mTimeoutReload.
            ev.mTimeout = DateTime.Now + ev.mTimeoutReload;
            UpdateActive();
        }

        private void UpdateActive()
        {
            var guard = mTab._mLogPanel._mTabProperties.mGuard;
            // The guard counts as active while at least one event is; with no events left it
            // becomes inactive.
            guard.mActive = guard.mEvents.Values.Any(x => x.mActive);
            MTailForm.This.UpdateGuardColour(mTab);
        }

        private void AddEvent()
        {
            if (mTab == null || string.IsNullOrEmpty(mName.Text))
            {
                return;
            }
            // Mono's NumericUpDown can miss a typed change made after Value was read, so the number the box shows is stored.
            decimal seconds = decimal.TryParse(mSeconds.Text, out var shown) ? Math.Max(mSeconds.Minimum, Math.Min(mSeconds.Maximum, shown)) : mSeconds.Value;
            // Example: a box showing 0 stores 1 second, 100000 stores 86400, and text that is not
            // a number falls back to Value.
            var reload = TimeSpan.FromSeconds((double)seconds);
            // The new event starts counting now and ends at now plus the reload time.
            var ev = new Preferences.GuardEvent { mName = mName.Text, mTimeoutReload = reload, mTimeRemaining = reload, mRefTime = DateTime.Now, mTimeout = DateTime.Now + reload, mAutoReset = mAutoReset.Checked, mTimerEvent = true };
            // Events are keyed by their fresh mGuid, so adding the same text twice gives two
            // separate events.
            mTab._mLogPanel._mTabProperties.mGuard.mEvents.Add(ev.mGuid, ev);
            UpdateActive();
            UpdateForm(mTab);
        }

        private void RemoveSelected()
        {
            if (mTab == null)
            {
                return;
            }
            foreach (ListViewItem item in mList.SelectedItems)
            {
                // Removal goes by the event's mGuid; the rows are rebuilt afterwards, so the
                // selected items are left in place here.
                mTab._mLogPanel._mTabProperties.mGuard.mEvents.Remove(((Preferences.GuardEvent)item.Tag).mGuid);
            }
            UpdateActive();
            UpdateForm(mTab);
        }
    }
}
