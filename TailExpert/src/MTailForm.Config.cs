/*
 * Handles the buttons beneath the config panel: apply, apply to all, export and import. They act
 * on the rule pane of the selected config page (filter, notify or translate) for the active tab.
 * Apply, apply-all and export first call Save on the pane, so edits made in the pane reach the
 * tab's rule list before that list is read or copied. Rules are written, read and deep-copied with
 * XmlSerializer. FilterLogTab creates the tab that a filter rule's matches go to, in the pane
 * opposite the rule's source tab.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace TailExpert
{
    /// <summary>The buttons under the config panel, and the output tab of a filter rule.</summary>
    public partial class MTailForm
    {
        /// <summary>The rule pane of the shown config page, or null on the other pages.</summary>
        private RuleListForm SelectedRulePane()
        {
            if (tcConfig.SelectedTab == tpFilter)
            {
                return _mFilterForm;
            }
            if (tcConfig.SelectedTab == tpNotify)
            {
                return _mNotifyForm;
            }
            // Any other page gives null; btnApply then only reloads and refreshes, while the other
            // buttons return at once.
            return tcConfig.SelectedTab == tpTranslate ? _mReplaceForm : null;
        }

        /// <summary>Shows the active tab's history again through its rules, unless "don't apply to history" is checked.</summary>
        private void btnApply_Click(object sender, EventArgs e)
        {
            log.Info(">>ENTER<< btnApply_Click()");
            SelectedRulePane()?.Save(MActivatedTab);
            // With DontApplyToHistory set, the rules are saved but the lines already shown are not
            // reloaded through them.
            if (MActivatedTab != null && !DontApplyToHistory)
            {
                ReloadListview(MActivatedTab);
            }
            RefreshActiveTab();
            log.Info("<<EXIT >> btnApply_Click()");
        }

        /// <summary>Gives every open tab the active tab's rules of the shown page and applies them.</summary>
        private void btnApplyAll_Click(object sender, EventArgs e)
        {
            log.Info(">>ENTER<< btnApplyAll_Click()");
            var pane = SelectedRulePane();
            if (pane == null || MActivatedTab == null)
            {
                return;
            }
            pane.Save(MActivatedTab);
            var rules = pane.Rules(MActivatedTab);
            foreach (var tab in fileTabsL.TabPages.Cast<ExtendedTabPage>().Concat(fileTabsR.TabPages.Cast<ExtendedTabPage>()))
            {
                // The active tab keeps its own list; every other tab's list is emptied and
                // refilled with copies.
                if (tab != MActivatedTab)
                {
                    var target = pane.Rules(tab);
                    target.Clear();
                    // A fresh copy for each tab means the tabs never share rule objects, so a
                    // later edit in one tab leaves the others alone.
                    target.AddRange(Copy(rules));
                }
                if (!DontApplyToHistory)
                {
                    ReloadListview(tab);
                }
            }
            RefreshActiveTab();
            log.Info("<<EXIT >> btnApplyAll_Click()");
        }

        /// <summary>
        /// Deep-copies the list by serializing it to XML and reading it back; only the members
        /// XmlSerializer writes, the public read/write ones, carry over.
        /// </summary>
        private static List<Preferences.FilterProperties> Copy(List<Preferences.FilterProperties> rules)
        {
            var serializer = new XmlSerializer(typeof(List<Preferences.FilterProperties>));
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, rules);
                // The stream is rewound so Deserialize reads from the start of what was just
                // written.
                stream.Position = 0;
                return (List<Preferences.FilterProperties>)serializer.Deserialize(stream);
            }
        }

        /// <summary>Writes the rules of the shown page of the active tab to an XML file.</summary>
        private void btnExport_Click(object sender, EventArgs e)
        {
            var pane = SelectedRulePane();
            if (pane == null || MActivatedTab == null)
            {
                return;
            }
            using (var dialog = new SaveFileDialog { Title = btnExport.Text, Filter = "XML files (*.xml)|*.xml|All files (*.*)|*.*", DefaultExt = "xml" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    pane.Save(MActivatedTab);
                    ExportRules(pane.Rules(MActivatedTab), dialog.FileName);
                }
            }
        }

        /// <summary>Adds the rules of an XML file to the shown page of the active tab.</summary>
        private void btnImport_Click(object sender, EventArgs e)
        {
            var pane = SelectedRulePane();
            if (pane == null || MActivatedTab == null)
            {
                return;
            }
            using (var dialog = new OpenFileDialog { Title = btnImport.Text, Filter = "XML files (*.xml)|*.xml|All files (*.*)|*.*" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    try
                    {
                        // Imported rules are appended after the existing ones, so importing the
                        // same file twice duplicates them; XmlSerializer reports malformed XML as
                        // an InvalidOperationException, which the catch below reports.
                        pane.Rules(MActivatedTab).AddRange(ImportRules(dialog.FileName));
                    }
                    catch (InvalidOperationException ex)
                    {
                        MessageBox.Show(ex.Message, btnImport.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    // The pane's list is redrawn so that the imported rules appear in it.
                    pane.UpdateListView(MActivatedTab, null, false);
                    if (!DontApplyToHistory)
                    {
                        ReloadListview(MActivatedTab);
                    }
                }
            }
        }

        public static void ExportRules(List<Preferences.FilterProperties> rules, string filename)
        {
            // File.Create overwrites an existing file of the same name.
            using (var stream = File.Create(filename))
            {
                new XmlSerializer(typeof(List<Preferences.FilterProperties>)).Serialize(stream, rules);
            }
        }

        public static List<Preferences.FilterProperties> ImportRules(string filename)
        {
            using (var stream = File.OpenRead(filename))
            {
                return (List<Preferences.FilterProperties>)new XmlSerializer(typeof(List<Preferences.FilterProperties>)).Deserialize(stream);
            }
        }

        /// <summary>Opens the tab a "new view" filter rule copies its matches into, on the other side of the source tab.</summary>
        public ExtendedTabPage FilterLogTab(ExtendedTabPage source, Preferences.FilterProperties rule)
        {
            // The name keeps a literal {0} and carries the rule's find text and the source tab's
            // name.
            var floaterName = "{0}Filter[" + rule.mFind + "]@" + source.Name;
            var tab = new ExtendedTabPage(floaterName, TailType.FILTER_TAIL);
            // The output tab always goes to the pane that does not hold the source tab.
            var fileTabs = source.Parent == fileTabsL ? fileTabsR : fileTabsL;
            tab.side = SelectSide(fileTabs == fileTabsL ? Preferences.Side.Left : Preferences.Side.Right, ref fileTabs);
            // The tab id is the rule's guid, the same key under which the tab is registered in
            // _mOutputWindows below.
            tab.mId = rule.mGuid;
            SetTabProperties(tab, "Filter[" + rule.mFind + "]", new[] { source.Text }, TailType.FILTER_TAIL, null, false, false, null, false, false, false, null, ref fileTabs);
            var lv = AttachListView(tab);
            UpdatePanels(tab, ref lv);
            AddTabToTreeView(tab, TailType.FILTER_TAIL);
            // The Selected handler is detached while the page is added, so adding it does not run
            // fileTabs_Selected, and it is attached again right after.
            fileTabs.Selected -= fileTabs_Selected;
            fileTabs.TabPages.Add(tab);
            fileTabs.Selected += fileTabs_Selected;
            // A second call for the same rule replaces the stored tab under that guid.
            source._mLogPanel._mOutputWindows[rule.mGuid] = tab;
            return tab;
        }
    }
}
