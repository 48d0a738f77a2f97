/*
 * One pane class serves several rule lists: the mRules selector passed in picks which list of a
 * tab's properties the pane shows and edits, while withReplace and the pane name decide whether
 * there is a Replace column and a "New view" box. UpdateListView stores the previous tab's check
 * marks, then rebuilds the column choices from the tab's log columns and builds one row per rule,
 * each row's Tag being the rule object itself. Add, Update and Remove change that list in place
 * through FillRule, rebuild the rows and then have the tab reloaded so the changed rules take
 * effect. Selecting a row copies its rule into the entry fields for a later Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace TailExpert
{
    /// <summary>
    /// The filter, notify and translate panes: the rules of the active tab, with the fields the
    /// rule class holds; a user adds, removes and (de)activates them.
    /// </summary>
    public class RuleListForm : SidePaneForm
    {
        /// <summary>
        /// Returns the rule list of a tab's properties; that same list object is read and changed,
        /// so edits made here are edits of the tab's rules.
        /// </summary>
        private readonly Func<TabProperties, List<Preferences.FilterProperties>> mRules;
        /// <summary>
        /// Editable, so a column name can be typed as well as picked; FillRule turns empty text
        /// into "All Columns".
        /// </summary>
        private readonly ComboBox mColumn = new ComboBox { Width = 110 };
        /// <summary>
        /// Its items are the eOperation names in declaration order, so an item's index equals its
        /// enum value.
        /// </summary>
        private readonly ComboBox mOperation = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        private readonly TextBox mFind = new TextBox { Width = 160 };
        private readonly TextBox mReplace = new TextBox { Width = 120 };
        private readonly CheckBox mInvert = new CheckBox { Text = "Invert", AutoSize = true };
        private readonly CheckBox mMatchCase = new CheckBox { Text = "Match case", AutoSize = true };
        private readonly CheckBox mRegEx = new CheckBox { Text = "RegEx", AutoSize = true };
        private readonly CheckBox mShowOnlyMatch = new CheckBox { Text = "Only match", AutoSize = true };
        private readonly CheckBox mNewView = new CheckBox { Text = "New view", AutoSize = true };
        /// <summary>
        /// When true, each row has a Replace cell after Find, and the header list has one more
        /// column.
        /// </summary>
        private readonly bool mWithReplace;

        public RuleListForm(string name, Func<TabProperties, List<Preferences.FilterProperties>> rules, bool withReplace)
        {
            Name = name;
            Text = name;
            mRules = rules;
            // Both header lists match the cells built in UpdateListView: 7 cells, or 8 with
            // Replace.
            mList = withReplace ? CreateList("Active", "Column", "Operation", "Find", "Replace", "Invert", "Match case", "RegEx") : CreateList("Active", "Column", "Operation", "Find", "Invert", "Match case", "RegEx");
            mWithReplace = withReplace;
            mList.CheckBoxes = true;
            mList.ItemChecked += List_ItemChecked;
            mList.SelectedIndexChanged += List_SelectedIndexChanged;
            mOperation.Items.AddRange(Enum.GetNames(typeof(Preferences.eOperation)));
            // Index 0 selects CONTAINS, the first eOperation value.
            mOperation.SelectedIndex = 0;
            mColumn.Text = "All Columns";
            var bar = CreateBar();
            bar.Controls.Add(new Label { Text = "Column", AutoSize = true });
            bar.Controls.Add(mColumn);
            bar.Controls.Add(mOperation);
            bar.Controls.Add(new Label { Text = "Find", AutoSize = true });
            bar.Controls.Add(mFind);
            if (withReplace)
            {
                bar.Controls.Add(new Label { Text = "Replace", AutoSize = true });
                bar.Controls.Add(mReplace);
            }
            bar.Controls.Add(mInvert);
            bar.Controls.Add(mMatchCase);
            bar.Controls.Add(mRegEx);
            bar.Controls.Add(mShowOnlyMatch);
            // Only the pane named "FilterForm" gets the "New view" check box.
            if (name == "FilterForm")
            {
                bar.Controls.Add(mNewView);
            }
            bar.Controls.Add(CreateButton("Add", (s, e) => AddRule()));
            bar.Controls.Add(CreateButton("Update", (s, e) => UpdateSelected()));
            bar.Controls.Add(CreateButton("Remove", (s, e) => RemoveSelected()));
            Controls.Add(mList);
            Controls.Add(bar);
        }

        /// <summary>The rules of this page of a tab.</summary>
        public List<Preferences.FilterProperties> Rules(ExtendedTabPage tab)
        {
            return mRules(tab._mLogPanel._mTabProperties);
        }

        public bool Active(ExtendedTabPage tab)
        {
            // False for a null tab or a tab with no active rule.
            return tab != null && mRules(tab._mLogPanel._mTabProperties).Any(r => r.mActive);
        }

        /// <summary>Writes the active marks of the list back into the tab's rules.</summary>
        public void Save(ExtendedTabPage tab)
        {
            // The rows belong to mTab, so marks are written back only for that tab.
            if (tab == null || tab != mTab)
            {
                return;
            }
            foreach (ListViewItem item in mList.Items)
            {
                ((Preferences.FilterProperties)item.Tag).mActive = item.Checked;
            }
        }

        public void UpdateListView(ExtendedTabPage tab, ExtendedTabPage prevTab, bool save)
        {
            // The old tab's marks are kept before its rows are replaced by the new tab's.
            if (save && prevTab != null)
            {
                Save(prevTab);
            }
            mTab = tab;
            ClearAll();
            if (tab == null)
            {
                return;
            }
            mColumn.Items.Clear();
            // "All Columns" always comes first; the tab's named columns follow, with empty headers
            // skipped.
            mColumn.Items.Add("All Columns");
            if (tab._mLogPanel._mlistview != null)
            {
                foreach (ColumnHeader c in tab._mLogPanel._mlistview.Columns)
                {
                    if (!string.IsNullOrEmpty(c.Text))
                    {
                        mColumn.Items.Add(c.Text);
                    }
                }
            }
            // Stops List_ItemChecked from treating the marks set while filling as user changes and
            // reloading the tab for each.
            mFilling = true;
            foreach (var rule in mRules(tab._mLogPanel._mTabProperties))
            {
                var fields = new List<string> { string.Empty, rule.mColumn, rule.mOperation.ToString(), rule.mFind, rule.mInvert.ToString(), rule.mMatchCase.ToString(), rule.mRegEx.ToString() };
                if (mWithReplace)
                {
                    // Example: with Replace the cells become Active, Column, Operation, Find,
                    // Replace, Invert, Match case, RegEx, matching the eight headers.
                    fields.Insert(4, rule.mReplace);
                }
                var item = new ListViewItem(fields.ToArray())
                {
                    Tag = rule,
                    Checked = rule.mActive
                };
                mList.Items.Add(item);
            }
            mFilling = false;
        }

        private void List_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            if (mFilling || mTab == null)
            {
                return;
            }
            ((Preferences.FilterProperties)e.Item.Tag).mActive = e.Item.Checked;
            // ReloadTab runs on every user change of a mark, so the tab follows the new set of
            // active rules.
            ReloadTab();
        }

        /// <summary>Shows the selected rule in the fields, to be changed with Update.</summary>
        private void List_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (mList.SelectedItems.Count == 0)
            {
                return;
            }
            // Only the first selected row is shown; Update then edits that same rule.
            var rule = (Preferences.FilterProperties)mList.SelectedItems[0].Tag;
            mColumn.Text = rule.mColumn;
            // Works because the combo's items follow the enum order; CONTAINSNOT, for example,
            // gives index 1.
            mOperation.SelectedIndex = (int)rule.mOperation;
            mFind.Text = rule.mFind;
            mReplace.Text = rule.mReplace;
            mInvert.Checked = rule.mInvert;
            mMatchCase.Checked = rule.mMatchCase;
            mRegEx.Checked = rule.mRegEx;
            mShowOnlyMatch.Checked = rule.mShowOnlyMatch;
            // The New view mark is set even where its box is hidden, so an Update keeps the rule's
            // own value.
            mNewView.Checked = rule.mNewView;
        }

        private void FillRule(Preferences.FilterProperties rule)
        {
            // Every field is taken from the entry fields, mFindDisplayString gets the same text as
            // mFind, and the match count is set back to 0.
            rule.mColumn = string.IsNullOrEmpty(mColumn.Text) ? "All Columns" : mColumn.Text;
            rule.mOperation = (Preferences.eOperation)mOperation.SelectedIndex;
            rule.mFind = mFind.Text;
            rule.mFindDisplayString = mFind.Text;
            rule.mReplace = mReplace.Text;
            rule.mInvert = mInvert.Checked;
            rule.mMatchCase = mMatchCase.Checked;
            rule.mRegEx = mRegEx.Checked;
            rule.mShowOnlyMatch = mShowOnlyMatch.Checked;
            rule.mMatchCount = 0;
            // A new view is opened only when New view turns from off to on, so updating a rule
            // that already had it opens no second view; mNewView is assigned after this check so
            // the old value is still read here.
            if (mNewView.Checked && !rule.mNewView)
            {
                MTailForm.This.FilterLogTab(mTab, rule);
            }
            rule.mNewView = mNewView.Checked;
        }

        private void AddRule()
        {
            if (mTab == null || string.IsNullOrEmpty(mFind.Text))
            {
                return;
            }
            var rule = new Preferences.FilterProperties();
            FillRule(rule);
            // The rule is appended to the tab's list itself, not to a copy.
            mRules(mTab._mLogPanel._mTabProperties).Add(rule);
            UpdateListView(mTab, null, false);
            ReloadTab();
        }

        private void UpdateSelected()
        {
            if (mTab == null || mList.SelectedItems.Count == 0 || string.IsNullOrEmpty(mFind.Text))
            {
                return;
            }
            // The selected row's Tag is the rule held in the tab's list, so it is changed in place
            // and nothing needs inserting.
            FillRule((Preferences.FilterProperties)mList.SelectedItems[0].Tag);
            UpdateListView(mTab, null, false);
            ReloadTab();
        }

        private void RemoveSelected()
        {
            if (mTab == null || mList.SelectedItems.Count == 0)
            {
                return;
            }
            var rules = mRules(mTab._mLogPanel._mTabProperties);
            foreach (ListViewItem item in mList.SelectedItems)
            {
                // Rules are removed by reference, taken from each row's Tag.
                rules.Remove((Preferences.FilterProperties)item.Tag);
            }
            UpdateListView(mTab, null, false);
            ReloadTab();
        }
    }
}
