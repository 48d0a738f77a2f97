/*
 * Builds and refreshes the main form's per-tab user interface: turning a clicked column into
 * filters, finding tab pages, creating the log list view, choosing a side for a new tab and
 * syncing menus, toolbars and status labels to a tab. The filter handler scans the active tab's
 * cached rows and adds equality filters one at a time, saving after each, then shows the filter
 * page of the config panel. CreateListView returns a virtual, owner-drawn details view with every
 * mouse, key, drag, draw and scroll event routed to this form's handlers. SelectSide resolves a
 * requested side into a concrete side and tab control and makes sure that panel is shown.
 * EnableDisableMenuItems first resets items to a baseline and then applies overrides by tail type,
 * side, pause state, active filters and the selected config page, so it should run whenever any of
 * these change.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TailExpert.Properties;

namespace TailExpert
{
    public partial class MTailForm : Form
    {
        /// <summary>
        /// Turns every distinct text in the right-clicked column into its own filter rule. It needs
        /// both an active tab and a row from the last hit test, and it does nothing when the
        /// clicked cell can't be found in that row.
        /// </summary>
        private void createFiltersForColumnItemsToolStripMenuItem_Click(object pSender, EventArgs pEventArgs)
        {
            if (MActivatedTab != null && lastHitInfo?.Item != null)
            {
                // IndexOf gives -1 when the hit sub-item is not in this row's collection, so the
                // check below drops clicks that landed outside any cell.
                int columnindex = lastHitInfo.Item.SubItems.IndexOf(lastHitInfo.SubItem);
                if (columnindex >= 0) // cell index must be 0 or larger
                {
                    // Counts the filters added in this click. Only the first one added is made
                    // active, and the count drives the cap below.
                    int numFilters = 0;
                    // Walks the in-memory row cache, not the visible virtual rows. Rows with fewer
                    // cells than the clicked index are skipped, so short lines never throw.
                    foreach (ListViewItem itemProcess in MActivatedTab._mLogPanel._mlistview._mItemsCache)
                    {
                        if (columnindex < itemProcess.SubItems.Count)
                        {
                            /* don't filter empty lines */
                            if (Preferences.Instance.mGlobalSettings.mFormatPlaceholder != itemProcess.SubItems[columnindex].Text &&
                                MActivatedTab._mLogPanel._mTabProperties.mFilter.Count(x => x.mFind == itemProcess.SubItems[columnindex].Text) == 0)
                            {
                                // Builds a plain equality rule: case-insensitive, not inverted, no
                                // regex. The column is stored by its header text, taken from the
                                // header at the clicked index. A text is skipped if it matches the
                                // format placeholder or is already the find string of any filter
                                // in the tab's list, whatever that filter's column.
                                Preferences.FilterProperties filterProp = new Preferences.FilterProperties
                                {
                                    mActive = numFilters == 0,
                                    mColumn = MActivatedTab._mLogPanel._mlistview.Columns[columnindex].Text,
                                    mGuid = Guid.NewGuid().ToString(),
                                    mFind = itemProcess.SubItems[columnindex].Text,
                                    mFindDisplayString = itemProcess.SubItems[columnindex].Text,
                                    mOperation = Preferences.eOperation.EQUAL,
                                    mInvert = false,
                                    mMatchCase = false,
                                    mRegEx = false,
                                    mShowOnlyMatch = false
                                };

                                AddNewFilterRule(MActivatedTab, filterProp);
                                // Saves the tab's filter set after each single addition, not once
                                // after the loop, so the rules added before a break are already
                                // stored.
                                _mFilterForm.Save(MActivatedTab);
                                // The increment comes before the test, so the loop stops only
                                // after the 101st filter has been added and saved. For example,
                                // when numFilters goes from 100 to 101, the message shows and the
                                // loop breaks.
                                if (++numFilters > 100)
                                {
                                    MessageBoxEx.ShowDialog(null, "Maximum number of filters reached.", 3000);
                                    break;
                                }
                            }
                        }
                    }

                    // Runs even when no filter was added. It expands the config panel, switches
                    // the toggle button's text to the hide label and selects the filter page so
                    // the new rules can be seen.
                    splitContainer2.Panel2Collapsed = false;
                    showPanelToolStripMenuItem.Text = Resources.MTailForm_collapseBtn_MouseClick_Hide_Panel;
                    tcConfig.SelectedTab = tpFilter;
                    // Stopping and then starting the timer restarts its countdown, so the panel
                    // gets the full delay before auto-hiding again.
                    if (Preferences.Instance.mGlobalSettings.mAutoHidePanel)
                    {
                        panelHideTimer.Stop();
                        panelHideTimer.Start();
                    }
                }
            }
        }
        
        /// <summary>
        /// Looks up a tab page by key (its Name) in the left tab control first, then in the right.
        /// A name found on both sides returns the left page, and null means neither side has it.
        /// </summary>
        private ExtendedTabPage GetTabPageFromName(string pName)
        {
            var idx = fileTabsL.TabPages.IndexOfKey(pName); 
            if (idx >= 0)
            {
                // The cast throws InvalidCastException if a page with this key is a plain TabPage
                // and not an ExtendedTabPage.
                return (ExtendedTabPage)fileTabsL.TabPages[idx];
            }
            
            idx = fileTabsR.TabPages.IndexOfKey(pName); 
            if (idx >= 0)
            {
                return (ExtendedTabPage)fileTabsR.TabPages[idx];
            }

            return null;
        }

        /// <summary>
        /// Creates the list view for one log tab. It runs in virtual mode, so rows come from
        /// lv_RetrieveVirtualItem on demand, and it is owner-drawn, so cells, rows and headers are
        /// painted by the lv_Draw* handlers. The name becomes the control's Name.
        /// </summary>
        private ExtendedListView CreateListView(string name)
        {
            ExtendedListView listViewItem = new ExtendedListView();
            listViewItem.ItemSelectionChanged += lv_ItemSelectionChanged;
            listViewItem.DragDrop += NewTab_DragDrop;
            listViewItem.DragEnter += NewTab_DragEnter;
            // Sets the virtual row count to 1,000,000 before VirtualMode is switched on further
            // down.
            listViewItem.SetVirtualListSize(1000000);
            listViewItem.MultiSelect = true;
            listViewItem.AllowDrop = true;
            listViewItem.View = View.Details;
            listViewItem.Dock = DockStyle.Fill;
            listViewItem.FullRowSelect = true;
            listViewItem.Enabled = true;
            listViewItem.LabelEdit = false;
            listViewItem.Mtooltip = new ToolTipEx();
            listViewItem.Font = Preferences.Instance.mGlobalSettings.mFont.ToFont();
            listViewItem.FontChanged += lv_FontChanged;
            listViewItem.HeaderStyle = ColumnHeaderStyle.Clickable;
            listViewItem.Sorting = SortOrder.Ascending;
            // The sorter gets this form, so column sorting can reach form state. Sorting is set to
            // ascending here as the starting order.
            listViewItem.ListViewItemSorter = new ExtendedListView.ListViewColumnSorter(this);
            listViewItem.LocationChanged += lv_LocationChanged;
            listViewItem.ColumnClick += lv_OnColumnClick;
            listViewItem.ColumnReordered += lv_ColumnReordered;
            listViewItem.DoubleClick += lv_DoubleClick;
            listViewItem.MouseClick += lv_MouseClick;
            listViewItem.ColumnRightClick += lv_ColumnRightClick;
            listViewItem.ColumnWidthChanged += lv_ColumnWidthChanged;
            listViewItem.ColumnWidthChanging += lv_ColumnWidthChanging;
            listViewItem.SelectedIndexChanged += lv_SelectedIndexChanged;
            listViewItem.ItemDrag += lv_ItemDrag;
            listViewItem.DragOver += Lv_DragOver;
            listViewItem.MouseLeave += lv_MouseLeave;
            listViewItem.MouseDown += lv_MouseDown;
            listViewItem.Scroll += lv_Scroll;
            listViewItem.onScroll += lv_onScroll;
            listViewItem.MouseWheel += lv_MouseWheel;
            listViewItem.ItemMouseHover += lv_ItemMouseHover;
            listViewItem.MouseMove += lv_MouseMove;
            listViewItem.MouseUp += lv_MouseUp;
            listViewItem.KeyDown += lv_KeyDown;
            listViewItem.KeyUp += lv_KeyUp;
            listViewItem.LostFocus += Lv_LostFocus;
            // The RetrieveVirtualItem handler is attached before VirtualMode is set to true on the
            // next line. A virtual list view needs this handler as soon as it asks for rows.
            listViewItem.RetrieveVirtualItem += lv_RetrieveVirtualItem;
            listViewItem.VirtualMode = true;
            // The control watcher is given the list view itself and starts listening at once. Its
            // MouseEnter is forwarded to the form's controlWatcher_MouseEnter.
            listViewItem.controlWatcher.AddControl(listViewItem);
            listViewItem.controlWatcher.StartListening();
            listViewItem.controlWatcher.MouseEnter += controlWatcher_MouseEnter;

            // Standard grid lines are used only when grid lines are on and vertical grid lines are
            // off. For example, mGridLines true with mVerticalGridLines true gives GridLines
            // false.
            listViewItem.GridLines = Preferences.Instance.mGlobalSettings.mGridLines && !Preferences.Instance.mGlobalSettings.mVerticalGridLines;
            listViewItem.Dock = DockStyle.Fill;
            listViewItem.AllowColumnReorder = true;
            listViewItem.HideSelection = false;
            listViewItem.ShowItemToolTips = false;
            listViewItem.Name = name;
            listViewItem.Cursor = Cursors.Default;
            listViewItem.OwnerDraw = true;
            // The column-resize timer starts disabled with a 2000 ms interval, and its tick is
            // handled by the list view's own method. Something else must enable it for it to fire.
            listViewItem.columnResizeTimer.Enabled = false;
            listViewItem.columnResizeTimer.Interval = 2000;
            listViewItem.columnResizeTimer.Tick += listViewItem.columnResizeTimer_Tick;
            listViewItem.HeaderStyle = ColumnHeaderStyle.Clickable;
            listViewItem.DrawSubItem += lv_DrawSubItem;
            listViewItem.DrawItem += lv_DrawItem;
            listViewItem.DrawColumnHeader += lv_DrawColumnHeader;
            listViewItem.Resize += lv_Resize;
            listViewItem.Focus();
            listViewItem.BringToFront();
            return listViewItem;
        }

        /// <summary>
        /// Hides the list view's custom tooltip when the list loses focus, unless focus has moved
        /// into the tooltip itself. A null tooltip is left alone.
        /// </summary>
        private void Lv_LostFocus(object sender, EventArgs e)
        {
            if (((ExtendedListView)sender).Mtooltip != null && !((ExtendedListView)sender).Mtooltip.Focused)
            {
                ((ExtendedListView)sender).Mtooltip.Hide(null, false, 5000);
            }
        }

        /// <summary>
        /// Resolves the requested side into a concrete side and returns it, passing the matching
        /// tab control back through the ref parameter. The panel for that side is un-collapsed.
        /// </summary>
        private Preferences.Side SelectSide(Preferences.Side pSide, ref TabControlDnD pTabCtrl)
        {
            // With Any, the right side is chosen when the left panel is collapsed, and the left
            // side otherwise. For example, Any with Panel1Collapsed true gives Right and
            // fileTabsR, and also shows Panel2.
            if (pSide == Preferences.Side.Any)
            {
                if (splitContainer3.Panel1Collapsed)
                {
                    pSide = Preferences.Side.Right;
                    pTabCtrl = fileTabsR;
                    splitContainer3.Panel2Collapsed = false;
                }
                else
                {
                    pSide = Preferences.Side.Left;
                    pTabCtrl = fileTabsL;
                    splitContainer3.Panel1Collapsed = false;
                }
            }
            else if (pSide == Preferences.Side.Left)
            {
                pTabCtrl = fileTabsL;
                if (splitContainer3.Panel1Collapsed)
                {
                    splitContainer3.Panel1Collapsed = false;
                }
            }
            else
            {
                // Every side value other than Any and Left lands here and maps to the right tab
                // control.
                pTabCtrl = fileTabsR;
                if (splitContainer3.Panel2Collapsed)
                {
                    splitContainer3.Panel2Collapsed = false;
                }
            }

            return pSide;
        }

        /// <summary>
        /// Syncs menus, toolbar buttons and status labels to one tab. Items are first set to a
        /// baseline, then the switch overrides them by tail type. The order matters: moving the
        /// baseline after the switch would undo the per-type choices.
        /// </summary>
        private void EnableDisableMenuItems(ExtendedTabPage pTab, TailType pTailType, Preferences.Side pSide, bool pPauzed)
        {
            formatToolStripMenuItem.Enabled = true;
            formatToolStripMenuItem.Visible = true;
            editToolStripMenuItem.Enabled = true;
            editToolStripMenuItem.Visible = true;
            viewToolStripMenuItem.Visible = true;
            viewToolStripMenuItem.Enabled = true;
            saveToolStripMenuItem.Enabled = true;
            saveAsAndReloadToolStripMenuItem.Enabled = true;
            saveSelectedToolStripMenuItem.Enabled = true;
            printToolStripMenuItem.Enabled = true;
            printSelectedToolStripMenuItem.Enabled = true;
            printPreviewToolStripMenuItem.Enabled = true;
            // Adding a timestamp offset is only offered when the tab's log format parses
            // timestamps.
            addTimestampOffsetToolStripMenuItem.Enabled = pTab._mLogPanel._mTabProperties.mLogFormat.mParseTimeStamp;

            reverseOrderToolStripMenuItem.Visible = true;
            reverseOrderToolStripMenuItem.Enabled = true;
            reverseOrderToolStripMenuItem.Checked = pTab._mLogPanel._mTabProperties.mReverseOrder;
            reverseOrderToolStripMenuItem.CheckState = pTab._mLogPanel._mTabProperties.mReverseOrder ? CheckState.Checked : CheckState.Unchecked;

            groupSubToolStripMenuItem.Enabled = true;
            // Regrouping is offered only when the tab has at least one group condition. An empty
            // list disables it.
            regroupCurrentLogToolStripMenuItem.Enabled = pTab._mLogPanel._mTabProperties.mGroupConditions.Count > 0;

            // The logcat filter item is off for every type except ADB, which turns it back on
            // below. Refresh is on for every type except merge, which turns it off below.
            changeLogcatFilterToolStripMenuItem.Enabled = false;
            refreshToolStripMenuItem.Enabled = true;
            refreshToolStripMenuItem2.Enabled = true;

            // Reload and Lua items get no baseline, so a tail type whose case does not set them,
            // custom tail included, keeps the values left from the previous call.
            switch (pTailType)
            {
                case TailType.ADB_TAIL:
                    changeLogcatFilterToolStripMenuItem.Enabled = true;
                    reloadFileToolStripMenuItem.Enabled = true;
                    reloadFileToolStripMenuItem1.Enabled = true;
                    luaScritpingToolStripMenuItem.Enabled = true;
                    luaEventScriptingToolStripMenuItem.Enabled = true;
                    break;
                case TailType.FILE_TAIL:
                    reloadFileToolStripMenuItem.Enabled = true;
                    reloadFileToolStripMenuItem1.Enabled = true;
                    luaScritpingToolStripMenuItem.Enabled = true;
                    luaEventScriptingToolStripMenuItem.Enabled = true;
                    break;
                case TailType.MERGE_TAIL:
                    reloadFileToolStripMenuItem.Enabled = false;
                    reloadFileToolStripMenuItem1.Enabled = false;
                    refreshToolStripMenuItem.Enabled = false;
                    refreshToolStripMenuItem2.Enabled = false;
                    luaScritpingToolStripMenuItem.Enabled = true;
                    luaEventScriptingToolStripMenuItem.Enabled = true;
                    break;
                case TailType.SFTPFILE_TAIL:
                    reloadFileToolStripMenuItem.Enabled = true;
                    reloadFileToolStripMenuItem1.Enabled = true;
                    luaScritpingToolStripMenuItem.Enabled = true;
                    luaEventScriptingToolStripMenuItem.Enabled = true;
                    break;
                case TailType.MQTT_TAIL:
                    reloadFileToolStripMenuItem.Enabled = true;
                    reloadFileToolStripMenuItem1.Enabled = true;
                    luaScritpingToolStripMenuItem.Enabled = true;
                    luaEventScriptingToolStripMenuItem.Enabled = true;
                    break;
                case TailType.RTT_TAIL:
                    reloadFileToolStripMenuItem.Enabled = true;
                    reloadFileToolStripMenuItem1.Enabled = true;
                    luaScritpingToolStripMenuItem.Enabled = true;
                    luaEventScriptingToolStripMenuItem.Enabled = true;
                    break;
                case TailType.LUASCRIPT_TAIL:
                    reloadFileToolStripMenuItem.Enabled = false;
                    reloadFileToolStripMenuItem1.Enabled = false;
                    luaScritpingToolStripMenuItem.Enabled = false;
                    luaEventScriptingToolStripMenuItem.Enabled = false;
                    break;
                case TailType.SYSLOG_TAIL:
                case TailType.SERIAL_TAIL:
                case TailType.OUTDBGSTRING_TAIL:
                    reloadFileToolStripMenuItem.Enabled = false;
                    reloadFileToolStripMenuItem1.Enabled = false;
                    luaScritpingToolStripMenuItem.Enabled = true;
                    luaEventScriptingToolStripMenuItem.Enabled = true;
                    break;
                case TailType.LUA_TAIL:
                    reloadFileToolStripMenuItem.Enabled = false;
                    reloadFileToolStripMenuItem1.Enabled = false;
                    luaScritpingToolStripMenuItem.Enabled = true;
                    luaEventScriptingToolStripMenuItem.Enabled = true;
                    break;
                case TailType.EVENTLOG_TAIL:
                    reloadFileToolStripMenuItem.Enabled = false;
                    reloadFileToolStripMenuItem1.Enabled = false;
                    luaScritpingToolStripMenuItem.Enabled = true;
                    luaEventScriptingToolStripMenuItem.Enabled = true;
                    break;
                case TailType.FILTER_TAIL:
                case TailType.CLIPBOARD_TAIL:
                    reloadFileToolStripMenuItem.Enabled = false;
                    reloadFileToolStripMenuItem1.Enabled = false;
                    luaScritpingToolStripMenuItem.Enabled = false;
                    luaEventScriptingToolStripMenuItem.Enabled = false;
                    break;
                case TailType.COMPARE_TAIL:
                    reloadFileToolStripMenuItem.Enabled = true;
                    reloadFileToolStripMenuItem1.Enabled = true;
                    luaScritpingToolStripMenuItem.Enabled = false;
                    luaEventScriptingToolStripMenuItem.Enabled = false;
                    break;
                case TailType.CUSTOM_TAIL:
                    // A custom tail hides the Format, Edit and View menus and disables saving,
                    // printing and reverse order. It also clears the reverse-order check mark.
                    formatToolStripMenuItem.Visible = false;
                    formatToolStripMenuItem.Enabled = false;
                    editToolStripMenuItem.Visible = false;
                    editToolStripMenuItem.Enabled = false;
                    viewToolStripMenuItem.Visible = false;
                    viewToolStripMenuItem.Enabled = false;
                    saveToolStripMenuItem.Enabled = false;
                    saveAsAndReloadToolStripMenuItem.Enabled = false;
                    saveSelectedToolStripMenuItem.Enabled = false;
                    printToolStripMenuItem.Enabled = false;
                    printSelectedToolStripMenuItem.Enabled = false;
                    printPreviewToolStripMenuItem.Enabled = false;

                    reverseOrderToolStripMenuItem.Enabled = false;
                    reverseOrderToolStripMenuItem.Visible = false;
                    reverseOrderToolStripMenuItem.Checked = false;
                    btnApply.Enabled = false;
                    btnApplyAll.Enabled = false;
                    btnImport.Enabled = false;
                    btnExport.Enabled = false;
                    break;
            }

            // The replace and notify labels show text in red only while a rule set is active for
            // this tab. Otherwise they are empty and black.
            toolStripStatusLabelReplaceStatus.Text = _mReplaceForm.Active(pTab) ? Resources.MTailForm_NewTab_Replace : string.Empty;
            toolStripStatusLabelReplaceStatus.ForeColor = _mReplaceForm.Active(pTab) ? Color.Red : Color.Black;

            toolStripStatusLabelNotifyStatus.Text = _mNotifyForm.Active(pTab) ? Resources.MTailForm_NewTab_Notify_Active : string.Empty;
            toolStripStatusLabelNotifyStatus.ForeColor = _mNotifyForm.Active(pTab) ? Color.Red : Color.Black;

            // Only the toolbar for the tab's own side is updated. Any side value other than Left
            // updates the right toolbar.
            if (pSide == Preferences.Side.Left)
            {
                if (_mFilterForm.Active(pTab))
                {
                    toolStripButtonFilterLeft.Image = Resources.FilterOnRed;
                    toolStripButtonFilterLeft.ToolTipText = Resources.MTailForm_NewTab_Filter_active;
                }
                else
                {
                    toolStripButtonFilterLeft.Image = Resources.FilterOff;
                    toolStripButtonFilterLeft.ToolTipText = Resources.MTailForm_NewTab_Filter_inactive;
                }

                // A paused tail shows the Start image, and a running one shows the Pause image.
                // Tag is set to true in both states.
                if (pPauzed)
                {
                    toolStripButtonPauseLeft.Image = Resources.Start3;
                    toolStripButtonPauseLeft.Tag = true;
                    toolStripButtonPauseLeft.ToolTipText = Resources.MTailForm_toolStripButtonPause_Click_Pause_Continue_log_output___Pauzed;
                }
                else
                {
                    toolStripButtonPauseLeft.Image = Resources.Pause3;
                    toolStripButtonPauseLeft.Tag = true;
                    toolStripButtonPauseLeft.ToolTipText = Resources.MTailForm_toolStripButtonPause_Click_Pause_Continue_log_output___Running;
                }

                toolStripLeft.Enabled = true;
            }
            else
            {
                if (_mFilterForm.Active(pTab))
                {
                    toolStripButtonFilterRight.Image = Resources.FilterOnRed;
                    toolStripButtonFilterRight.ToolTipText = Resources.MTailForm_NewTab_Filter_active;
                }
                else
                {
                    toolStripButtonFilterRight.Image = Resources.FilterOff;
                    toolStripButtonFilterRight.ToolTipText = Resources.MTailForm_NewTab_Filter_inactive;
                }

                if (pPauzed)
                {
                    toolStripButtonPauseRight.Image = Resources.Start3;
                    toolStripButtonPauseRight.Tag = true;
                    toolStripButtonPauseRight.ToolTipText = Resources.MTailForm_toolStripButtonPause_Click_Pause_Continue_log_output___Pauzed;
                }
                else
                {
                    toolStripButtonPauseRight.Image = Resources.Pause3;
                    toolStripButtonPauseRight.Tag = true;
                    toolStripButtonPauseRight.ToolTipText = Resources.MTailForm_toolStripButtonPause_Click_Pause_Continue_log_output___Running;
                }

                toolStripRight.Enabled = true;
            }

            if (_mFilterForm.Active(pTab))
            {
                toolStripStatusLabelFilterStatus.Text = Resources.MTailForm_NewTab_Filtered;
                toolStripStatusLabelFilterStatus.ForeColor = Color.Red;
            }
            else
            {
                toolStripStatusLabelFilterStatus.Text = Resources.MTailForm_NewTab_Unfiltered;
                toolStripStatusLabelFilterStatus.ForeColor = Color.Black;
            }

            // The state label is red when paused. When the tail is running and the tab is in
            // scroll mode, the last cached row is scrolled into view. The count check avoids
            // indexing into an empty cache.
            if (pPauzed)
            {
                toolStripStatusLabelTailState.Text = Resources.MTailForm_toolStripButtonPause_Click_Pauzed;
                toolStripStatusLabelTailState.ForeColor = Color.Red;
            }
            else
            {
                toolStripStatusLabelTailState.Text = Resources.MTailForm_toolStripButtonPause_Click_Running;
                toolStripStatusLabelTailState.ForeColor = Color.Black;
                if (pTab._mLogPanel._mScroll && pTab._mLogPanel._mlistview._mItemsCache.Count > 0)
                {
                    pTab._mLogPanel._mlistview._mItemsCache[pTab._mLogPanel._mlistview._mItemsCache.Count - 1].EnsureVisible();
                }
            }

            // A running tail shows the new tab's running text; a paused one keeps its paused text.
            if (!pPauzed)
            {
                toolStripStatusLabelTailState.Text = Resources.MTailForm_NewTab_Running;
            }

            // The all-tabs toolbar is only ever enabled here. With zero tabs its current state is
            // left unchanged.
            if (numTabs > 0)
            {
                toolStripAll.Enabled = true;
            }

            // This block sets the Apply, Apply All, Import and Export buttons for every tail type,
            // after the switch above. They are enabled only when tabs exist and one of the listed
            // config pages is selected.
            if ((numTabs > 0) && (tcConfig.SelectedTab == tpFilter || tcConfig.SelectedTab == tpGuard || 
                                  tcConfig.SelectedTab == tpTranslate || tcConfig.SelectedTab == tpStatistics || 
                                  tcConfig.SelectedTab == tpPlotter || tcConfig.SelectedTab == tpNotify))
            {
                btnApply.Enabled = true;
                btnApplyAll.Enabled = true;

                // The labels are picked by page index, so the cases depend on the config pages'
                // order: 0 filter, 1 notification, 2 translation, 3 guard, 4 statistics, 5
                // plotter. For statistics and plotter, Import, Export and Apply All stay off while
                // Apply stays on.
                switch (tcConfig.SelectedIndex)
                {
                    case 0:
                        btnExport.Text = @"Export Filters";
                        btnImport.Text = @"Import Filters";
                        btnExport.Enabled = true;
                        btnImport.Enabled = true;
                        break;

                    case 1:
                        btnExport.Text = @"Export Notifications";
                        btnImport.Text = @"Import Notifications";
                        btnExport.Enabled = true;
                        btnImport.Enabled = true;
                        break;

                    case 2:
                        btnExport.Text = @"Export Translations";
                        btnImport.Text = @"Import Translations";
                        btnExport.Enabled = true;
                        btnImport.Enabled = true;
                        break;

                    case 3:
                        btnExport.Text = @"Export Guard";
                        btnImport.Text = @"Import Guard";
                        btnExport.Enabled = true;
                        btnImport.Enabled = true;
                        break;

                    case 4:
                        btnExport.Text = @"Export Statistics";
                        btnImport.Text = @"Import Statistics";
                        btnExport.Enabled = false;
                        btnImport.Enabled = false;
                        btnApplyAll.Enabled = false;
                        break;

                    case 5:
                        btnExport.Text = @"Export Plotter";
                        btnImport.Text = @"Import Plotter";
                        btnExport.Enabled = false;
                        btnImport.Enabled = false;
                        btnApplyAll.Enabled = false;
                        break;
                }
            }
            else
            {
                // When there are no tabs or another config page is selected, all four config
                // buttons are disabled.
                btnApply.Enabled = false;
                btnApplyAll.Enabled = false;
                btnImport.Enabled = false;
                btnExport.Enabled = false;
            }
            // Checks only the format menu entry whose text equals the tab's log format name and
            // unchecks every other one. Only items whose exact type is ToolStripSeparator are
            // skipped, and any other item is cast to ToolStripMenuItem.
            foreach (object item in formatToolStripMenuItem.DropDownItems)
            {
                if (item.GetType().Equals(typeof(ToolStripSeparator)))
                {
                    continue;
                }
                if (((ToolStripMenuItem)item).Text.CompareTo(pTab._mLogPanel._mTabProperties.mLogFormat.mName) == 0)
                {
                    ((ToolStripMenuItem)item).Checked = true;
                }
                else
                {
                    ((ToolStripMenuItem)item).Checked = false;
                }
            }
        }
    }
}
