/*
 * Turns batches of tailed log lines into list view rows for a tab, and keeps the tab's raw line
 * history and optional save file in step with them. PrintLogLines is the entry point engines call
 * from their own threads. It updates the lines-per-second display, writes the batch to the save
 * file, adds it to _mLogText under a lock and trims that history. It then runs AddLogLines on the
 * UI thread while _mMutexGuard is held. AddLogLines optionally runs the tab's Lua handlers, then
 * picks one of four loops: with or without text or date-time filters, and plain text or formatted.
 * It builds one ListViewItem per non-empty line and passes the collected rows to UpdateListview
 * while _mMutexListView is held. RunLua lets a script handler rewrite a buffer on the UI thread
 * and returns the replaced list to the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using System.Xml.Serialization;
using ListViewItem = System.Windows.Forms.ListViewItem;

namespace TailExpert
{
    public partial class MTailForm : Form
    {
        /// <summary>
        /// Can be called from any thread. Off the UI thread it re-invokes itself with the same
        /// arguments and does nothing else. On the UI thread it walks the buffer in order and skips
        /// any entry whose value is null or empty in every branch. Each key is a line number that
        /// may end in an 'a' or 'b' origin marker. reverse is only passed on to UpdateListview.
        /// </summary>
        public void AddLogLines(ExtendedTabPage tab,  List<KeyValuePair<string, string>> buffer, bool reverse, bool updateprogress = false)
        {
            int indx = -1;
            bool bNotification = false;
            double progressVal = 0;
            double progressMax = 100;

            if(buffer.Count > CLogMessageColumnWidth)
            {
                progressMax = buffer.Count;
            }

            // Both colors start as the global background, so on a tab without at least two parent
            // tabs every row gets the same tab color whatever its marker.
            Color tabcolor0 = Preferences.Instance.mGlobalSettings.mBgColor;
            Color tabcolor1 = Preferences.Instance.mGlobalSettings.mBgColor;

         
            // On a merged tab, the first parent tab gives the color for keys that do not end in
            // 'b', and the second gives it for keys that do; further parent tabs are not consulted
            // here.
            if(tab._mParentTabs != null && tab._mParentTabs.Count >1)
            {
               tabcolor0 = tab._mParentTabs[0].BackColor;
               tabcolor1 = tab._mParentTabs[1].BackColor;
            }
           
            // All four parameters are passed through unchanged. An exception from Invoke, such as
            // when the form is already disposed, is swallowed and the batch is not shown.
            if (InvokeRequired)
            {
                var d = new SetAddLogLinesCallback(AddLogLines);
                try
                {
                    Invoke(d, new object[] { tab, buffer, reverse, updateprogress });
                }
                catch (Exception) { }
                
            }
            else
            {
                // _mMutexListView is held while the rows are built and handed to UpdateListview.
                // It is released after the branch finishes, so another thread waiting on it does
                // not see a half-built batch.
                tab._mLogPanel._mMutexListView.WaitOne();
                // If loading was stopped before this call, no rows are built, but the mutex is
                // still released and the statistics form still refreshed. Each loop below rechecks
                // the flag before every line, so stopping mid-load ends the loop, and the rows
                // built so far still reach UpdateListview.
                if (tab._mLogPanel._mStopLoad == false)
                {
                    // The filter branch is taken when at least one text filter or date-time filter
                    // exists. Only in this branch can a line be hidden by the filters or dropped
                    // by the timestamp-delta filter.
                    if (tab._mLogPanel._mTabProperties.mFilter.Count > 0 || 
                        tab._mLogPanel._mTabProperties.mDateTimeFilter.Count > 0)
                    {
                        if (tab._mLogPanel._mLuaEventScripting)
                        {
                            try
                            {
                                //Run the Lua script that performs special actions before runing any filters
                                foreach (var handler in tab._mLogPanel._mLuaEventHandlers)
                                {
                                    // RunLua takes the buffer by ref, so a handler may replace the
                                    // whole list, and the loop below then reads the replaced list.
                                    // Handlers run in the order of _mLuaEventHandlers. Because the
                                    // try wraps the whole loop, an exception shows a message box
                                    // and skips the remaining handlers, but the buffer as it stood
                                    // at that point is still loaded.
                                    handler.Value.RunLua(ref buffer);
                                }
                            }
                            catch (System.Exception Ex)
                            {
                                MessageBox.Show(Ex.Message, "Error in Lua script", MessageBoxButtons.OK,
                                                MessageBoxIcon.Error);
                            }
                        }

                        // Formatted mode, where RunLogFormat splits each line into columns; the
                        // else branch further down shows each line as raw text instead.
                        if (tab._mLogPanel._mPlainText == false)
                        {
                            indx = -1;

                            // Rows are collected here and passed to UpdateListview in a single
                            // call after the loop, so the list view is changed once per batch
                            // rather than once per line.
                            List<ListViewItem> lines = new List<ListViewItem>();
                            

                            Cursor.Current = Cursors.AppStarting;
                           

                            for (indx = 0; indx < buffer.Count && tab._mLogPanel._mStopLoad == false; indx++)
                            {
                                // A key such as "120b" yields the tag "120", and since its last
                                // character is 'b' the row takes tabcolor1; a key "120" with no
                                // marker also yields "120" but takes tabcolor0. TrimEnd removes
                                // every trailing 'a' or 'b', not only the last one.
                                var rawMessage = buffer[indx].Value;
                                // The 'a'/'b' origin marker is removed so the key can be used as a
                                // line number and item name; the row keeps the whole key as mKey.
                                var tag = buffer[indx].Key.TrimEnd(new char[] { 'a', 'b' });
                               


                                // With format errors muted, the UI is pumped before every line, in
                                // addition to the periodic pump at the end of the loop body.
                                if (tab._mLogPanel._mMuteFormatError == true)
                                {
                                  
                                    Application.DoEvents();
                                }
                                if (!String.IsNullOrEmpty(rawMessage))
                                {
                                   
                                   // When the log format has split delimiters, every character of
                                   // the first delimiter string is stripped from both ends of the
                                   // line. Example: a first delimiter " |" turns " | a | b |" into
                                   // "a | b". Only this branch trims; the unfiltered formatted
                                   // branch parses the untouched line.
                                   var processedMessage = tab._mLogPanel._mTabProperties.mLogFormat.mSplitDelimiter.Length > 0 ?rawMessage.TrimStart(tab._mLogPanel._mTabProperties.mLogFormat.mSplitDelimiter[0].ToCharArray()).TrimEnd(tab._mLogPanel._mTabProperties.mLogFormat.mSplitDelimiter[0].ToCharArray()) : rawMessage;
                                    
                                    

                                    // Every row starts with empty text and the trimmed line number
                                    // as its Name. The per-row state read later by filtering,
                                    // notification and drawing lives in the ItemProperties object
                                    // stored in Tag.
                                    ListViewItem lvi = new ListViewItem
                                                           {
                                                               Text = String.Empty,
                                                               Name = tag,
                                                               Tag = new ItemProperties(),
                                                               Font = tab._mLogPanel._mTabProperties.mFont.ToFont(),
                                                               ImageIndex = 0

                                                           };

                                    ((ItemProperties)lvi.Tag).bgGroupColor = Preferences.Instance.mGlobalSettings.mBgGroupColor;
                                    ((ItemProperties)lvi.Tag).fgGroupColor = Preferences.Instance.mGlobalSettings.mFgGroupColor;
                                    ((ItemProperties)lvi.Tag).bgNotifyColor = tab._mLogPanel._mTabProperties.mBgColor;
                                    ((ItemProperties)lvi.Tag).fgNotifyColor = tab._mLogPanel._mTabProperties.mFgColor;
                                    ((ItemProperties)lvi.Tag).bgHighLightColor = Preferences.Instance.mGlobalSettings.mHighLightBgColor;
                                    ((ItemProperties)lvi.Tag).fgHighLightColor = Preferences.Instance.mGlobalSettings.mHighLightFgColor;
                                    
                                    ((ItemProperties)lvi.Tag).tabColor = buffer[indx].Key[buffer[indx].Key.Length - 1] == 'b' ? tabcolor1 : tabcolor0;
                                    ((ItemProperties)lvi.Tag).bHighLight = false;
                                    ((ItemProperties)lvi.Tag).bNotify = false;
                                    ((ItemProperties)lvi.Tag).bGroup = false;
                                    ((ItemProperties)lvi.Tag).bVisible = true;
                                    ((ItemProperties)lvi.Tag).mLineLength = processedMessage.Length; //set number of character on this line.
										                             
                                    // A tag that is not a valid Int32, for example one that still
                                    // carries other letters, makes Convert.ToInt32 throw. The
                                    // error is only logged: mLineNr keeps its unconverted value,
                                    // while mLineNrStr below still holds the text, and the row is
                                    // built as usual.
                                    try
                                    {
                                        ((ItemProperties)lvi.Tag).mLineNr = Convert.ToInt32(tag);
                                    }
                                    catch (Exception err)
                                    {
                                        log.Error("Exception: " + err.Message + "," + err.StackTrace);
                                    }
                                    ((ItemProperties)lvi.Tag).mLineNrStr = tag;
                                    ((ItemProperties)lvi.Tag).mKey = buffer[indx].Key;
                                    // These are the row colors before any of the Run* steps below
                                    // receive the item.
                                    lvi.ForeColor = tab._mLogPanel._mTabProperties.mFgColor;
                                    lvi.BackColor = tab._mLogPanel._mTabProperties.mBgColor;

                                    //Parse the line and splits into columns according to LogFormat
                                    int ret = RunLogFormat(tab, processedMessage, tag, ref lvi);
                                    // A line with ret below 0 is dropped completely: it is not
                                    // added, not auto-grouped and does not trigger the periodic UI
                                    // pump. A ret of 0 keeps the line, but level iconifying needs
                                    // ret above 0.
                                    if (ret >= 0) //-1 signals error
                                    {
                                        //Handle ADB messages
                                        if (tab._mLogPanel._mTailType == TailType.ADB_TAIL)
                                        {
                                            // For ADB tails the message is replaced by
                                            // RunTidLookup's result, and every later filter,
                                            // replace and timestamp step works on that text
                                            // instead of the parsed line.
                                            processedMessage = RunTidLookup(tab, processedMessage, ref lvi);
                                        }

                                        // A line stays visible only if the date-time filter
                                        // returns non-null and the text filter then accepts it.
                                        // RunFilter is not called for lines the date-time filter
                                        // rejects.
                                        bool bVisible = (RunDateTimeFilter(tab, processedMessage, ref lvi) != null);
                                        if (bVisible)
                                        {
                                            //Filter with full string
                                            bVisible = RunFilter(tab, tag, processedMessage, ref lvi);
                                        }

                                        // This flag ends up true only when level iconifying
                                        // applies and RunLogLevel returns non-null. When
                                        // mLevelStatisticsFiltered is set, lines the filters
                                        // already hid skip the level check. Example: iconifying
                                        // on, ret 2, filters pass, RunLogLevel returns null:
                                        // bVisible is stored as false and the row is not added.
                                        bool bIconifyNotVisible = false;
                                        //If the message fails =>  Will not iconify anyway
                                        if (ret > 0 && tab._mLogPanel._mTabProperties.mLogFormat.mIconifyLevel)
                                        {
                                            if (bVisible || !Preferences.Instance.mGlobalSettings.mLevelStatisticsFiltered)
                                            {
                                                //Filter with log level only
                                                bIconifyNotVisible = (RunLogLevel(tab, processedMessage, tag, ref lvi) != null);
                                            }
                                        }
                                        ((ItemProperties)lvi.Tag).bVisible = (bVisible && (bIconifyNotVisible || !tab._mLogPanel._mTabProperties.mLogFormat.mIconifyLevel));

                                        //If visible, replace the line
                                        if (bVisible)
                                        {
                                            //if message fails=> Will not iconify anyway
                                            if (bIconifyNotVisible || !tab._mLogPanel._mTabProperties.mLogFormat.mIconifyLevel)
                                            {    
                                                // Only rows that will be shown get here.
                                                // RunReplace's result is the text used for
                                                // notification, plotting, statistics and guard
                                                // checks, while the filters and the timestamp-delta
                                                // filter work on processedMessage.
                                                String rmsg = RunReplace(tab, processedMessage, ref lvi);

                                                //Check notification
                                                bNotification = RunNotification(tab, rmsg, ref lvi);

                                                //Calculate Timestamp
                                                if (tab._mLogPanel._mTabProperties.mLogFormat.mParseDate ||
                                                    tab._mLogPanel._mTabProperties.mLogFormat.mParseTimeStamp)
                                                {
                                                    
                                                    // In this branch AdjustTimeStamp runs even when
                                                    // mTimeStampDelta is zero; the unfiltered branch
                                                    // skips it in that case. mPrevTimeStamp is kept on
                                                    // the tab properties, so the delta carries over from
                                                    // the last row of the previous batch.
                                                    AdjustTimeStamp(tab, ref lvi, tab._mLogPanel._mTabProperties.mLogFormat.mTimeStampDelta);
                                                    tab._mLogPanel._mTabProperties.mPrevTimeStamp = CalculateTimeStampDelta(tab, ref lvi, tab._mLogPanel._mTabProperties.mPrevTimeStamp);
                                                    
                                                    //Calculate delay between messages
                                                    //Reusing same LogFormat for deltatime calculation
                                                    if(!RunTimeStampDeltaFilter(tab, tag, processedMessage, ref lvi))
                                                    {
                                                        // A row rejected by the delta filter is dropped
                                                        // after it has already updated mPrevTimeStamp, so
                                                        // the next row's delta is measured from it. It also
                                                        // skips RunAutoGroup and the periodic UI pump at the
                                                        // end of the loop body.
                                                        continue;
                                                    }
                                                }

                                                //Check plotting
                                                RunPlotter(tab, rmsg, ref lvi);

                                                //Check statistics
                                                RunStatistics(tab, rmsg, ref lvi);

                                                //Check Guard
                                                RunGuard(tab, rmsg, ref lvi);

                                                ((ItemProperties)lvi.Tag).bVisible = (bVisible && (bIconifyNotVisible || !tab._mLogPanel._mTabProperties.mLogFormat.mIconifyLevel));
                                                ((ItemProperties)lvi.Tag).mBookMarkImageIndex = tab._mLogPanel._mTabProperties.mBookmarks.ContainsKey(((ItemProperties)lvi.Tag).mLineNr) ? 1 : 0;
                                                // The bookmark image is chosen by looking up the
                                                // parsed mLineNr, so a row whose tag failed to
                                                // convert is matched with whatever mLineNr held.
                                                // Index 1 marks a bookmarked row and 0 an unmarked
                                                // one.
                                                lines.Add(lvi);
                                            }
                                        }

                                        //Register autogroup
                                        RunAutoGroup(tab, indx, tab._mLogPanel._mlistview);

                                        //No reason to update screen that often 
                                        if (indx % CLogMessageColumnWidth == 0)
                                        {
                                            // RunAutoGroup above gets the loop index for every
                                            // parsed line that was not dropped by the delta
                                            // filter, visible or not. The UI is then pumped
                                            // whenever indx is a multiple of
                                            // CLogMessageColumnWidth, starting with the first line
                                            // at index 0.
                                            Application.DoEvents();
                                        }
                                    }
                                }                            
                            }

                            

                            try
                            {
                                // bNotification holds only the result for the last row that
                                // reached RunNotification, because each call overwrites it. The
                                // first flag is false for formatted rows and the second true for
                                // the filter branch. An exception, such as when the tab's controls
                                // are gone, is swallowed.
                                UpdateListview(tab, lines, false, true, bNotification, reverse);
                            }
                            catch (Exception)
                            {
                                //Object has been deleted
                            }

                            Cursor.Current = Cursors.Default;
                        }
                        else
                        {

                            indx = -1;

                            // Plain-text filter branch: there is no column parsing, date-time
                            // filter, level check or timestamp work, and only lines that RunFilter
                            // accepts are added to lines.
                            List<ListViewItem> lines = new List<ListViewItem>();


                            Cursor.Current = Cursors.AppStarting;
                            for (indx = 0; indx < buffer.Count && tab._mLogPanel._mStopLoad == false; indx++)
                            {
                                var rawMessage = buffer[indx].Value;
                                var tag = buffer[indx].Key.TrimEnd(new char[] { 'a', 'b' });

                                // In this branch the UI is pumped both here and at the end of the
                                // loop body whenever indx is a multiple of CLogMessageColumnWidth,
                                // and also before every line when format errors are muted.
                                if (tab._mLogPanel._mMuteFormatError == true || (indx % CLogMessageColumnWidth) == 0)
                                {
                                    Application.DoEvents();
                                }

                                if (!String.IsNullOrEmpty(rawMessage))
                                {
                                    ListViewItem lvi = new ListViewItem
                                    {
                                        Text = String.Empty,
                                        Name = tag,
                                        Tag = new ItemProperties(),
                                        Font = tab._mLogPanel._mTabProperties.mFont.ToFont(),
                                        ImageIndex = 0

                                    };

                                    ((ItemProperties)lvi.Tag).bgGroupColor = Preferences.Instance.mGlobalSettings.mBgGroupColor;
                                    ((ItemProperties)lvi.Tag).fgGroupColor = Preferences.Instance.mGlobalSettings.mFgGroupColor;
                                    ((ItemProperties)lvi.Tag).bgNotifyColor = tab._mLogPanel._mTabProperties.mBgColor;
                                    ((ItemProperties)lvi.Tag).fgNotifyColor = tab._mLogPanel._mTabProperties.mFgColor;
                                    ((ItemProperties)lvi.Tag).bgHighLightColor = Preferences.Instance.mGlobalSettings.mHighLightBgColor;
                                    ((ItemProperties)lvi.Tag).fgHighLightColor = Preferences.Instance.mGlobalSettings.mHighLightFgColor;
                                    
                                    ((ItemProperties)lvi.Tag).tabColor = buffer[indx].Key[buffer[indx].Key.Length - 1] == 'b' ? tabcolor1 : tabcolor0;
                                    ((ItemProperties)lvi.Tag).bHighLight = false;
                                    ((ItemProperties)lvi.Tag).bNotify = false;
                                    ((ItemProperties)lvi.Tag).bGroup = false;
                                    ((ItemProperties)lvi.Tag).bVisible = true;
                                    ((ItemProperties)lvi.Tag).mLineLength = rawMessage.Length; //set number of character on this line.

                                    // This is the same line-number parse as in the formatted loop;
                                    // a failure is logged and the row is still built.
                                    try
                                    {
                                        ((ItemProperties)lvi.Tag).mLineNr = Convert.ToInt32(tag);
                                    }
                                    catch (Exception err)
                                    {
                                        log.Error("Exception: " + err.Message + "," + err.StackTrace);
                                    }
                                    ((ItemProperties)lvi.Tag).mLineNrStr = tag;
                                    ((ItemProperties)lvi.Tag).mKey = buffer[indx].Key;
                                    lvi.ForeColor = tab._mLogPanel._mTabProperties.mFgColor;
                                    lvi.BackColor = tab._mLogPanel._mTabProperties.mBgColor;

                                    // In hex mode both the line and the tab's selected line ending
                                    // are converted, so filtering, replacing and the shown text
                                    // all work on the hex form. mLineLength was already taken from
                                    // the unconverted line.
                                    if (tab._mLogPanel._mPrintHex)
                                    {
                                        rawMessage = StringUtils.ConvertStringToHex(rawMessage);
                                        rawMessage += StringUtils.ConvertStringToHex(tab._mLogPanel._mTabProperties.mLineEnd[(int)tab._mLogPanel._mTabProperties.eLineEnd]);

                                    }

                                    // Subitems are positional. Index 0 is the item text, 1 is
                                    // empty, 2 is the line number, and 3 is the replaced message,
                                    // which is added only for lines the filter keeps.
                                    lvi.SubItems.Add(String.Empty);
                                    lvi.SubItems.Add(tag);

                                    //Filter with full string
                                    bool bVisible = RunFilter(tab, tag, rawMessage, ref lvi);
                                    ((ItemProperties)lvi.Tag).bVisible = bVisible;
                                    // Lines that RunFilter rejects are stored with bVisible false
                                    // but are not added to lines, so UpdateListview never receives
                                    // them.
                                    if (bVisible)
                                    {
                                        String rmsg = RunReplace(tab, rawMessage, ref lvi);

                                        // The message column shows the replaced text, which is
                                        // also the text notification, plotting, statistics and
                                        // guard receive.
                                        lvi.SubItems.Add(rmsg);

                                        //Check notification
                                        bNotification = RunNotification(tab, rmsg, ref lvi);

                                        //Check plotting
                                        RunPlotter(tab, rmsg, ref lvi);

                                        //Check statistics
                                        RunStatistics(tab, rmsg, ref lvi);

                                        //Check Guard
                                        RunGuard(tab, rmsg, ref lvi);

                                        ((ItemProperties)lvi.Tag).mBookMarkImageIndex = tab._mLogPanel._mTabProperties.mBookmarks.ContainsKey(((ItemProperties)lvi.Tag).mLineNr) ? 1 : 0;

                                        lines.Add(lvi);
                                    }

                                    //No reason to update screen that often 
                                    if (indx % CLogMessageColumnWidth == 0)
                                    {
                                        Application.DoEvents();
                                    }
                                }
                            }


                            // Both flags are true here: plain-text rows, and the filter branch.
                            UpdateListview(tab, lines, true, true, bNotification, reverse);

                            Cursor.Current = Cursors.Default;
                        }
                    }
                    else
                    {
                        // With no filter set, the Lua handlers run exactly as in the filter
                        // branch. Every line that parses is then kept, unless level iconifying
                        // removes it.
                        if (tab._mLogPanel._mLuaEventScripting)
                        {
                            try
                            {
                                //Run the Lua script that peforms special actions before runing any filters
                                foreach (var handler in tab._mLogPanel._mLuaEventHandlers)
                                {
                                    handler.Value.RunLua(ref buffer);
                                }
                            }
                            catch (Exception Ex)
                            {
                                MessageBox.Show(Ex.Message, "Error in Lua script", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }


                        if (tab._mLogPanel._mPlainText == false)
                        {
                            indx = -1;

                            List<ListViewItem> lines = new List<ListViewItem>();


                            Cursor.Current = Cursors.AppStarting;
                            for (indx = 0; indx < buffer.Count && tab._mLogPanel._mStopLoad == false; indx++)
                            {
                                var rawMessage = buffer[indx].Value;
                                var tag = buffer[indx].Key.TrimEnd(new char[] { 'a', 'b' });

                                if (updateprogress == true)
                                {
                                    Invoke((MethodInvoker)delegate
                                    {
                                        progressVal = (double)indx * 100 / progressMax;
                                    });
                                }

                                // Without filters the UI is pumped before every
                                // CLogMessageColumnWidth-th line, and before every line when
                                // format errors are muted.
                                if (tab._mLogPanel._mMuteFormatError == true || (indx % CLogMessageColumnWidth) == 0)
                                {
                                    Application.DoEvents();
                                }

                                if (!String.IsNullOrEmpty(rawMessage))
                                {
                                    // No delimiter trimming is done here; the raw line is parsed
                                    // as it is.
                                    String processedMessage = rawMessage;

                                    ListViewItem lvi = new ListViewItem
                                    {
                                        Text = String.Empty,
                                        Name = tag,
                                        Tag = new ItemProperties(),
                                        Font = tab._mLogPanel._mTabProperties.mFont.ToFont(),
                                        ImageIndex = 0

                                    };

                                    ((ItemProperties)lvi.Tag).bgGroupColor = Preferences.Instance.mGlobalSettings.mBgGroupColor;
                                    ((ItemProperties)lvi.Tag).fgGroupColor = Preferences.Instance.mGlobalSettings.mFgGroupColor;
                                    ((ItemProperties)lvi.Tag).bgNotifyColor = tab._mLogPanel._mTabProperties.mBgColor;
                                    ((ItemProperties)lvi.Tag).fgNotifyColor = tab._mLogPanel._mTabProperties.mFgColor;
                                    ((ItemProperties)lvi.Tag).bgHighLightColor = Preferences.Instance.mGlobalSettings.mHighLightBgColor;
                                    ((ItemProperties)lvi.Tag).fgHighLightColor = Preferences.Instance.mGlobalSettings.mHighLightFgColor;

                                    ((ItemProperties)lvi.Tag).tabColor = buffer[indx].Key[buffer[indx].Key.Length - 1] == 'b' ? tabcolor1 : tabcolor0;
                                    ((ItemProperties)lvi.Tag).bHighLight = false;
                                    ((ItemProperties)lvi.Tag).bNotify = false;
                                    ((ItemProperties)lvi.Tag).bGroup = false;
                                    ((ItemProperties)lvi.Tag).bVisible = true;
                                    ((ItemProperties)lvi.Tag).mLineLength = processedMessage.Length; //set number of character on this line.

                                    try
                                    {
                                        ((ItemProperties)lvi.Tag).mLineNr = Convert.ToInt32(tag);
                                    }
                                    catch (Exception err)
                                    {
                                        log.Error("Exception: " + err.Message + "," + err.StackTrace);
                                    }
                                    ((ItemProperties)lvi.Tag).mLineNrStr = tag;
                                    ((ItemProperties)lvi.Tag).mKey = buffer[indx].Key;
                                    lvi.ForeColor = tab._mLogPanel._mTabProperties.mFgColor;
                                    lvi.BackColor = tab._mLogPanel._mTabProperties.mBgColor;

                                    //Parse the line and splits into columns according to LogFormat
                                    int ret = RunLogFormat(tab, processedMessage, tag, ref lvi);
                                    // Lines whose parse returns below 0 are dropped, as in the
                                    // filter branch.
                                    if (ret >= 0)
                                    {
                                        //Iconify Lines that does not match the Level filtering
                                        if ((ret > 0 && tab._mLogPanel._mTabProperties.mLogFormat.mIconifyLevel) && (RunLogLevel(tab, processedMessage, tag, ref lvi) == null))
                                        {
                                            // With level iconifying on and ret above 0, a line
                                            // RunLogLevel rejects is dropped here, before any TID
                                            // lookup, replace, notification or timestamp step, so
                                            // it never touches mPrevTimeStamp. A ret of 0 skips
                                            // the level check and keeps the line.
                                            continue;
                                        }

                                        //Handle ADB messages
                                        if (tab._mLogPanel._mTailType == TailType.ADB_TAIL)
                                        {
                                            // Here the TID lookup runs after the level check, so
                                            // RunLogLevel sees the text from before the lookup. In
                                            // the filter branch the lookup runs before the filters
                                            // instead.
                                            processedMessage = RunTidLookup(tab, processedMessage, ref lvi);
                                        }

                                        // Every line that reaches this point is shown. bVisible
                                        // stays at the true set above, and the replaced text feeds
                                        // notification, plotting, statistics and guard.
                                        String rmsg = RunReplace(tab, processedMessage, ref lvi);

                                        //Check notification
                                        bNotification = RunNotification(tab, rmsg, ref lvi);


                                        //Calculate Timestamp
                                        if (tab._mLogPanel._mTabProperties.mLogFormat.mParseDate ||
                                                tab._mLogPanel._mTabProperties.mLogFormat.mParseTimeStamp)
                                        {
                                            // A zero delta leaves the parsed timestamp as it is,
                                            // while the delta to the previous row is still
                                            // computed and stored in mPrevTimeStamp.
                                            if(tab._mLogPanel._mTabProperties.mLogFormat.mTimeStampDelta.TotalMilliseconds != 0)
                                            { 
                                                AdjustTimeStamp(tab, ref lvi, tab._mLogPanel._mTabProperties.mLogFormat.mTimeStampDelta);
                                            }
                                            tab._mLogPanel._mTabProperties.mPrevTimeStamp = CalculateTimeStampDelta(tab, ref lvi, tab._mLogPanel._mTabProperties.mPrevTimeStamp);
                                        }
                                            

                                        //Check plotting
                                        RunPlotter(tab, rmsg, ref lvi);

                                        //Check statistics
                                        RunStatistics(tab, rmsg, ref lvi);

                                        //Check Guard
                                        RunGuard(tab, rmsg, ref lvi);


                                        ((ItemProperties)lvi.Tag).mBookMarkImageIndex = tab._mLogPanel._mTabProperties.mBookmarks.ContainsKey(((ItemProperties)lvi.Tag).mLineNr) ? 1 : 0;

                                        // Unlike the filter branch, this branch makes no
                                        // RunAutoGroup call.
                                        lines.Add(lvi);
                                        //No reason to update screen that often 
                                        if (indx % CLogMessageColumnWidth == 0)
                                        {
                                            // This pump sits inside the ret >= 0 block, so lines
                                            // that fail to parse never trigger it.
                                            Application.DoEvents();
                                        }
                                    }
                                }
                            }

                            try
                            {
                                // The first flag is false for formatted rows and the second false
                                // for the unfiltered branch; exceptions are swallowed as in the
                                // filter branch.
                                UpdateListview(tab, lines, false, false, bNotification, reverse);
                            }
                            catch (Exception)
                            {
                                //Object has been deleted
                            }

                            Cursor.Current = Cursors.Default;
                        }
                        else
                        {
                            // Plain text without filters: every non-empty line becomes a row, with
                            // no filter, parse, level or timestamp step.
                            List<ListViewItem> lines;

                            indx = -1;
                            {
                                lines = new List<ListViewItem>();
                                Cursor.Current = Cursors.AppStarting;
                                for (indx = 0; indx < buffer.Count && tab._mLogPanel._mStopLoad == false; indx++)
                                {
                                    var rawMessage = buffer[indx].Value;
                                    var tag = buffer[indx].Key.TrimEnd(new char[] { 'a', 'b' });

                                    


                                    // With format errors muted the UI is pumped here, and again
                                    // after every row at the end of the loop body.
                                    if (tab._mLogPanel._mMuteFormatError == true)
                                    {
                                        Application.DoEvents();
                                    }

                                    if (!String.IsNullOrEmpty(rawMessage))
                                    {
                                        ListViewItem lvi = new ListViewItem
                                        {
                                            Text = String.Empty,
                                            Name = tag,
                                            Tag = new ItemProperties(),
                                            Font = tab._mLogPanel._mTabProperties.mFont.ToFont(),
                                            ImageIndex = 0

                                        };

                                        ((ItemProperties)lvi.Tag).bgGroupColor = Preferences.Instance.mGlobalSettings.mBgGroupColor;
                                        ((ItemProperties)lvi.Tag).fgGroupColor = Preferences.Instance.mGlobalSettings.mFgGroupColor;
                                        ((ItemProperties)lvi.Tag).bgNotifyColor = tab._mLogPanel._mTabProperties.mBgColor;
                                        ((ItemProperties)lvi.Tag).fgNotifyColor = tab._mLogPanel._mTabProperties.mFgColor;
                                        ((ItemProperties)lvi.Tag).bgHighLightColor = Preferences.Instance.mGlobalSettings.mHighLightBgColor;
                                        ((ItemProperties)lvi.Tag).fgHighLightColor = Preferences.Instance.mGlobalSettings.mHighLightFgColor;

                                        ((ItemProperties)lvi.Tag).tabColor = buffer[indx].Key[buffer[indx].Key.Length - 1] == 'b' ? tabcolor1 : tabcolor0;
                                        ((ItemProperties)lvi.Tag).bHighLight = false;
                                        ((ItemProperties)lvi.Tag).bNotify = false;
                                        ((ItemProperties)lvi.Tag).bGroup = false;

                                        
                                        ((ItemProperties)lvi.Tag).mLineLength = rawMessage.Length; //set number of character on this line.

                                        try
                                        {
                                            ((ItemProperties)lvi.Tag).mLineNr = Convert.ToInt32(tag);
                                        }
                                        catch (Exception err)
                                        {
                                            log.Error("Exception: " + err.Message + "," + err.StackTrace);
                                        }
                                        ((ItemProperties)lvi.Tag).mLineNrStr = tag;
                                        ((ItemProperties)lvi.Tag).mKey = buffer[indx].Key;
                                        lvi.ForeColor = tab._mLogPanel._mTabProperties.mFgColor;
                                        lvi.BackColor = tab._mLogPanel._mTabProperties.mBgColor;

                                        lvi.SubItems.Add(String.Empty);
                                        lvi.SubItems.Add(tag);

                                        // Hex conversion happens after mLineLength was taken from
                                        // the original line, so the stored length stays that of
                                        // the unconverted text.
                                        if (tab._mLogPanel._mPrintHex)
                                        {
                                            rawMessage = StringUtils.ConvertStringToHex(rawMessage);
                                            rawMessage += StringUtils.ConvertStringToHex(tab._mLogPanel._mTabProperties.mLineEnd[(int)tab._mLogPanel._mTabProperties.eLineEnd]);

                                        }

                                        ((ItemProperties)lvi.Tag).mBookMarkImageIndex = tab._mLogPanel._mTabProperties.mBookmarks.ContainsKey(((ItemProperties)lvi.Tag).mLineNr) ? 1 : 0;
                                        // The message column gets the raw or hex text, not the
                                        // RunReplace result, while notification, plotting,
                                        // statistics and guard receive the replaced text.
                                        lvi.SubItems.Add(rawMessage);

                                        String rmsg = RunReplace(tab, rawMessage, ref lvi);

                                        //Check notification
                                        bNotification = RunNotification(tab, rmsg, ref lvi);

                                        //Check plotting
                                        RunPlotter(tab, rmsg, ref lvi);

                                        //Check statistics
                                        RunStatistics(tab, rmsg, ref lvi);

                                        //Check Guard
                                        RunGuard(tab, rmsg, ref lvi);

                                        lines.Add(lvi);

                                        // This loop pumps the UI after every added row, not every
                                        // CLogMessageColumnWidth rows, so the window keeps
                                        // handling messages while a large plain file loads.
                                        Application.DoEvents();
                                    }
                                }

                                Cursor.Current = Cursors.Default;  
                                // The flags are true for plain-text rows and false for the
                                // unfiltered branch.
                                UpdateListview(tab, lines, true, false, bNotification, reverse);

                                // On a merged tab, Tail_LoadFinished is called after every batch
                                // handled in this branch, once its rows have been handed to
                                // UpdateListview.
                                if (tab._mLogPanel._mTailType == TailType.MERGE_TAIL)
                                {
                                    Tail_LoadFinished(tab);
                                }

                                
                            }
                        }
                    }
                }
                // The mutex is released before the statistics form is refreshed, so UpdateForm
                // runs without holding _mMutexListView.
                tab._mLogPanel._mMutexListView.ReleaseMutex();

                // The statistics window is refreshed once per batch, and only when its live update
                // is on.
                if (_mStatisticsForm.LifeUpdate)
                {
                    _mStatisticsForm.UpdateForm(tab);
                }

                Cursor.Current = Cursors.Default;  
            }
        }

        /// <summary>
        /// Reads the whole input file into memory and appends it, followed by a line terminator,
        /// after whatever the output file already holds.
        /// </summary>
        private void CombineMultipleFilesIntoSingleFile(string inputFilePath , string outputFilePath)
        {
            using (var outputStream = File.AppendText(outputFilePath))
            {
                outputStream.WriteLine(File.ReadAllText(inputFilePath));
            }
        }

        /// <summary>
        /// The new lines are written to a temp file first, then the existing file contents are
        /// added after them. File.Replace swaps the result in and keeps the old file as
        /// "&lt;name&gt;.bck"; a file that does not exist yet is the temp file itself.
        /// </summary>
        private void Prepend(string filename, List<string> lines) {
            // GetTempFileName creates an empty file, which WriteAllLines overwrites with the new
            // lines so they come first in the combined file.
            var tempFilename = Path.GetTempFileName();
            File.WriteAllLines(tempFilename, lines.ToArray());
            if (File.Exists(filename))
            {
                CombineMultipleFilesIntoSingleFile(filename, tempFilename);
                File.Replace(tempFilename, filename, filename + ".bck");
            }
            else
            {
                File.Move(tempFilename, filename);
            }
        }

        /// <summary>
        /// prepend true means the batch belongs before the existing lines. In that case it is
        /// prepended to the save file, inserted at the front of _mLogText and shown with the
        /// reverse flag set.
        /// </summary>
        public void PrintLogLines(ExtendedTabPage t ,TailEngine tail, List<KeyValuePair<string, string>> buffer, long fsize, double linesPerSecond, bool prepend = false)
        {
            ExtendedTabPage tab = t;
            //Show total lines per second in statusbar
            string rate;
            // The moving average is used only for the active tab, and only once at least one
            // sample exists; it keeps the last 10 samples. Example: samples 100, 200 and 300 show
            // "200 Lines/s". Otherwise the current rate is shown as is, but the sample is still
            // recorded, so the next call for the active tab averages it in.
            if (t == this.MActivatedTab && this.movingAvarageLinesPerSecond.Count > 0)
            {
                this.movingAvarageLinesPerSecond.Add(linesPerSecond);
                if (this.movingAvarageLinesPerSecond.Count() > 10)
                {
                    this.movingAvarageLinesPerSecond.RemoveAt(0);
                }
                // Aggregate needs a non-empty list, which the Add just above guarantees.
                double average = this.movingAvarageLinesPerSecond.Aggregate((sum, v) => sum + v);
                rate = (average / (double)this.movingAvarageLinesPerSecond.Count()).ToString("F0") + " Lines/s";
            }
            else
            {
                this.movingAvarageLinesPerSecond.Add(linesPerSecond);
                rate = linesPerSecond.ToString("F0") + " Lines/s";
            }
            // Engines print from their own threads; the status bar is laid out on the UI thread only.
            OnUi(() => this.toolStripLinesPerSecond.Text = rate);

            // An exception from the file write, the trim or either invoke is swallowed for the
            // whole batch. A failed save therefore also skips adding the lines to _mLogText and to
            // the view.
            try
            {
                // Saving needs both the _mSaveToFile flag and a non-empty path. Only the line
                // texts are written; the keys with their origin markers are not.
                if (tab._mLogPanel._mSaveToFile && !String.IsNullOrEmpty(tab._mLogPanel._mSaveFile))
                {
                    if (!prepend)
                    {
                        File.AppendAllLines(tab._mLogPanel._mSaveFile, buffer.Select(x => x.Value).ToList());
                    }
                    else {
                        Prepend(tab._mLogPanel._mSaveFile, buffer.Select(x => x.Value).ToList());

                    }
                }

                // _mNumPrevLogMessages is set next to the count before this batch is added, which
                // is where appended lines start in _mLogText.
                tab._mLogPanel._mLogTextUpdate = true;

                //Append the new text to the end and kepp the same history
                tab._mLogPanel._mNumPrevLogMessages = tab._mLogPanel._mLogText.Count();
                // The engines of a merged tab add from their own threads, so one adds at a time.
                lock (tab._mLogPanel._mLogText)
                {
                    if (!prepend)
                    {
                        tab._mLogPanel._mLogText.AddRange(buffer);
                    }
                    else {
                        //Reverse order can be prepended
                        tab._mLogPanel._mLogText.InsertRange(0, buffer);
                    }
                }
               
                //Reduce number of lines in Logwindow
                if (Preferences.Instance.mGlobalSettings.mNumScrollLines > 0 && tab._mLogPanel._mLogText.Count > Preferences.Instance.mGlobalSettings.mNumScrollLines)
                {
                    // The trim runs synchronously on the UI thread and takes the same lock as the
                    // add above. It runs only when mNumScrollLines is positive and the history is
                    // longer than that limit.
                    this.Invoke(
                       (Action)(() =>
                       {
                           // A tab that is closing is not trimmed.
                           if (t._mIsClosing == false)
                           lock (tab._mLogPanel._mLogText)
                           {
                               // Example with mNumScrollLines 1000 and 1200 lines: in normal order
                               // the first 200, which are the oldest, are removed. In reverse
                               // order or on a prepend, items 1000 to 1199 at the end are removed
                               // instead.
                               if (tab._mLogPanel._mTabProperties.mReverseOrder == false && prepend == false)
                               {
                                   tab._mLogPanel._mLogText.RemoveRange(0, tab._mLogPanel._mLogText.Count - Preferences.Instance.mGlobalSettings.mNumScrollLines);
                               }
                               else
                               {
                                   tab._mLogPanel._mLogText.RemoveRange(Preferences.Instance.mGlobalSettings.mNumScrollLines, tab._mLogPanel._mLogText.Count - Preferences.Instance.mGlobalSettings.mNumScrollLines);
                               }
                           }
                       }

                       )
                    );
                }

                Cursor.Current = Cursors.AppStarting;

                //Only allow one Guard at a time
                _mMutexGuard.WaitOne();
                // Items are built on the UI thread while _mMutexGuard is held, so guard checks
                // from different tails never overlap. The prepend flag is passed on as the reverse
                // flag. The mutex is released even when the form is gone and Invoke throws.
                try
                {
                    this.Invoke(
                           (Action)(() =>
                           {
                               AddLogLines(tab, buffer, prepend);
                           }

                           )
                       );
                }
                finally
                {
                    _mMutexGuard.ReleaseMutex();
                }

              
                Cursor.Current = Cursors.Default;
                
            }
            catch (Exception)
            {
                //Object has been deleted
            }
        }

        /// <summary>
        /// Runs one script handler on the buffer, on the UI thread. From another thread the call
        /// goes through Invoke with an argument array. The ref parameter's new value is written
        /// back into args[1], so a list the handler replaced reaches the caller's buffer.
        /// </summary>
        public void RunLua(ScriptHandler handler,ref List<KeyValuePair<string, string>> buffer)
        {
            if (InvokeRequired)
            {
                var d = new SetRunLuaCallback(RunLua);
                try
                {
                    object[] args = new object[] { handler, buffer };
                    Invoke(d, args);
                    buffer = (List<KeyValuePair<string, string>>)args[1];
                }
                catch (Exception ex)
                {
                    // If the invoke fails, the error is logged and the caller's buffer is left as
                    // it was.
                    log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
                }

            }
            else
            {
                Cursor.Current = Cursors.AppStarting;
                RunLuaDelegate(handler, ref buffer);
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Does nothing when handler is null, leaving buffer unchanged.
        /// </summary>
        public void RunLuaDelegate(ScriptHandler handler, ref List<KeyValuePair<string, string>> buffer)
        {
            if (handler != null)
            {
                handler.RunLua(ref buffer);
            }
        }

    }
}
