/*
 * Compares two line lists with a diff engine and shows the result as two aligned, colour-coded
 * virtual list views, a per-row graph model and a summary popup; a separate helper copies a
 * window's pixels into an image. CompareTabs builds one DiffList_TextFile per side and runs
 * DiffEngine.ProcessDiff. It then walks the span report twice: once to count rows, and once to
 * create one left and one right ListViewItem per row, so both caches grow in step. The same
 * GraphResults list is shared by both tabs and graphPanel, and a translucent band marking the
 * visible rows is painted over the panel. The static _mQuitRunningCommand flag is cleared at the
 * start and polled per row, so other code can stop the row loop.
 */
using DifferenceEngine;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TailExpert
{
    public partial class MTailForm : System.Windows.Forms.Form
    {

        /// <summary>
        /// Number of rows in the last compare that fall in spans other than NoChange. CompareTabs
        /// first sets it to the total row count and then subtracts every unchanged span, and the
        /// popup reads it to decide between "Files are equal" and the summary.
        /// </summary>
        private int _mNumdiffLines;
        /// <summary>
        /// CaptureWindow passes this to BitBlt so the source pixels are copied into the bitmap
        /// unchanged.
        /// </summary>
        public const Int32 SRCCOPY = 0x00CC0020; // BitBlt dwRop parameter
        /// <summary>
        /// Panel beside the two lists that receives the shared GraphResults list; its height is the
        /// pixel range the row count is scaled to.
        /// </summary>
        GraphPanel graphPanel;
        /// <summary>
        /// Diff engine of the most recent compare; CompareTabs replaces it with a new instance on
        /// every run.
        /// </summary>
        DiffEngine de;

        /// <summary>
        /// Stop request shared across the class. CompareTabs resets it to false before diffing,
        /// then checks it at the top of every span and every row, so setting it true from elsewhere
        /// ends the row loop and resets the progress bar to 0.
        /// </summary>
        public static bool _mQuitRunningCommand;
        /// <summary>
        /// log4net logger named after this class; both catch blocks in CompareTabs write to it.
        /// </summary>
        static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// Compare two log files on a line per line basis.
        /// </summary>
        /// <param name="tabLeft"></param>
        /// <param name="tabRight"></param>
        /// <param name="leftText"></param>
        /// <param name="rightText"></param>
        /// <param name="skipCharsLeft"></param>
        /// <param name="skipCharsRight"></param>
        /// <param name="bNewDiff"></param>
        /// <param name="prevGraphResults"></param>
        /// <param name="progress"></param>

        void CompareTabs(ExtendedTabPage tabLeft, ExtendedTabPage tabRight, List<KeyValuePair<string,string>> leftText, List<KeyValuePair<string, string>> rightText, int skipCharsLeft, int skipCharsRight,
                         bool bNewDiff, List<GraphResults> prevGraphResults, int progress)
        {
            // Totals gathered from the diff report: numAdds is every row shown, and the two missed
            // counters hold one-sided rows. The popup below prints them.
            int numAdds = 0;
            int numMissedRight = 0;
            int numMissedLeft = 0;

            // Nothing is cleared or built if either tab is absent.
            if (tabLeft == null || tabRight == null) return;

            // The left tab's progress bar reports the whole compare, including the work done for
            // the right tab.
            UpdateProgress(tabLeft, progress);
            // A new diff starts both caches empty, so row numbering restarts at 1. Otherwise the
            // new rows are appended after the cached ones and numbering continues from there.
            if (bNewDiff)
            {
                tabLeft._mLogPanel._mlistview._mItemsCache.Clear();
                tabRight._mLogPanel._mlistview._mItemsCache.Clear();
            }

            // Both tab colours stay white; they are only copied into each row's
            // ItemProperties.tabColor.
            Color tabColorLeft = Color.White;
            Color tabColorRight = Color.White;

            // On a follow-up diff the earlier graph entries are copied first, so the graph keeps
            // one entry per cached row plus one per new row.
            var tempGraphResults = new List<GraphResults>();
            if (!bNewDiff)
                tempGraphResults.AddRange(prevGraphResults);

            // Both tabs hold the same list object, so an entry added below is seen through either
            // tab and later through graphPanel.
            tabLeft.graphResults = tempGraphResults;
            tabRight.graphResults = tempGraphResults;

            // Cleared before the long loop, so a stop request left over from an earlier command
            // does not end this compare at once.
            _mQuitRunningCommand = false;
            // If either text list is null, the caches may already be cleared and the graph list
            // reassigned, but no rows, graph entries or popup are produced.
            if (leftText != null && rightText != null)
            {
                DiffList_TextFile oldText;
                DiffList_TextFile newText;

                try
                {
                    // Five fixed steps of 5 move the bar by 25 before the row loop. For example, a
                    // call with progress 0 reaches 25 once the report is ready.
                    progress += 5;
                    UpdateProgress(tabLeft, progress);
                    // Each side is wrapped with its own skip count, together with the global
                    // ignore-case and ignore-whitespace settings, so both sides are compared under
                    // the same options.
                    oldText = new DiffList_TextFile(leftText, skipCharsLeft, Preferences.Instance.mGlobalSettings.mCompareIgnoreCase,
                                                    Preferences.Instance.mGlobalSettings.mCompareIgnoreWhiteSpace);
                    progress += 5;
                    UpdateProgress(tabLeft, progress);
                    newText = new DiffList_TextFile(rightText, skipCharsRight, Preferences.Instance.mGlobalSettings.mCompareIgnoreCase,
                                                    Preferences.Instance.mGlobalSettings.mCompareIgnoreWhiteSpace); ;
                }
                catch (Exception e)
                {
                    // A failure while wrapping either list restores the cursor, logs the stack,
                    // tells the user and abandons the compare before any rows are built.
                    this.Cursor = Cursors.Default;
                    log.Error("Exception: " + e.Message + "," + e.StackTrace);
                    MessageBox.Show(e.Message, "File processing error, check file contents.");
                    return;
                }

                try
                {
                    // Pixels of graph height per displayed row; it is recomputed once the row
                    // total is known.
                    double factor = 1.0;
                    progress += 5;
                    UpdateProgress(tabLeft, progress);
                    // ProcessDiff must run before DiffReport, which returns the spans it computed
                    // at the configured diff level.
                    de = new DiffEngine();
                    de.ProcessDiff(oldText, newText, Preferences.Instance.mGlobalSettings.mDiffLevel);
                    progress += 5;
                    UpdateProgress(tabLeft, progress);
                    // Spans come back in display order, and each has a Status, a Length and the
                    // start index in the source and destination lists.
                    ArrayList diffReport = de.DiffReport();
                    progress += 5;
                    UpdateProgress(tabLeft, progress);
                    // Row number given to the first new item: one past the rows already cached, so
                    // 1 after a clear.
                    int count = tabLeft._mLogPanel._mlistview._mItemsCache.Count + 1;
                    // Height of the graph panel in pixels; used to scale rows and to decide how
                    // opaque the band is.
                    int tabHeight = graphPanel.Size.Height;
                    // The missing-line counts add the lines of each one-sided span. Example: a
                    // two-line span only in the left file gives numMissedLeft = 2.

                    foreach (DiffResultSpan drs in diffReport)
                    {

                        // Every span adds its full length, whatever its status, because each span
                        // row becomes exactly one paired row in the lists.
                        numAdds += drs.Length;
                        numMissedLeft += drs.Status == DiffResultSpanStatus.DeleteSource ? drs.Length : 0;
                        numMissedRight += drs.Status == DiffResultSpanStatus.AddDestination ? drs.Length : 0;
                    }

                    // Example: a 400-pixel panel and 2000 rows give 0.2 pixels per row. Because
                    // the division is done in double, a row total of zero does not throw here.
                    factor = tabHeight / (double)numAdds;
                    // Graphics object for painting directly onto the panel; it is used after the
                    // lists are filled to draw the visible-rows band.
                    Graphics g = graphPanel.CreateGraphics();
                    // The left and right lists receive exactly one item per row in every case
                    // below, so index i in each refers to the same aligned row.
                    List<System.Windows.Forms.ListViewItem> lvLeftItems = new List<System.Windows.Forms.ListViewItem>();
                    List<System.Windows.Forms.ListViewItem> lvRightItems = new List<System.Windows.Forms.ListViewItem>();
                    int k;

                    k = 0;
                    // Starts at the total and loses every NoChange span below. For example, 10
                    // rows with a 7-row unchanged span leave 3 differing rows.
                    _mNumdiffLines = numAdds;
                    foreach (DiffResultSpan drs in diffReport)
                    {
                        // Checked once per span; the inner row loops only leave their own for, and
                        // this check then leaves the span loop.
                        if (_mQuitRunningCommand) {
                            UpdateProgress(tabLeft, 0);
                            break;
                        }
                        // Each status becomes one row pair. DeleteSource shows the left text
                        // beside a blank, AddDestination shows a blank beside the right text, and
                        // NoChange and Replace show both texts. Each status uses its own pair of
                        // colour settings.
                        switch (drs.Status)
                        {
                            // Lines found only in the left file: the left item shows the source
                            // line and the right item is a blank placeholder, which keeps both
                            // lists aligned.
                            case DiffResultSpanStatus.DeleteSource:
                                for (int i = 0; i < drs.Length; i++)
                                {
                                    // The graph entry is added before the stop check, so it is
                                    // recorded even for the row at which a stop is seen.
                                    var tempResults = new GraphResults();
                                    tempResults.resultStatus = ResultStatus.Right;
                                    tempGraphResults.Add(tempResults);

                                    if (_mQuitRunningCommand)
                                    {
                                        UpdateProgress(tabLeft, 0);
                                        break;
                                    }
                                    // Progress moves from the current value toward +50 in
                                    // proportion to rows made per left-file line. Example: after
                                    // reaching 25, row 50 of 100 left lines reports 50. Right-only
                                    // rows also raise count, so the value can go past +50.
                                    UpdateProgress(tabLeft, (int)(progress + 50 * ((double)count/ (double)leftText.Count)));

                                    // The item's own Text stays empty, and its Name is the row
                                    // number as text. Its Tag is an ItemProperties whose notify
                                    // and highlight colours are all set to this row's compare
                                    // colour, and whose group, highlight and notify flags start
                                    // false.
                                    System.Windows.Forms.ListViewItem blank1lvi = new System.Windows.Forms.ListViewItem
                                    {
                                        Text = string.Empty,
                                        Name = count.ToString(),
                                        Tag = new ItemProperties(),
                                        Font = Preferences.Instance.mGlobalSettings.mFont.ToFont(),
                                        ImageIndex = 0
                                    };
                                    ((ItemProperties)(blank1lvi.Tag)).bgGroupColor = Preferences.Instance.mGlobalSettings.mBgGroupColor;
                                    ((ItemProperties)(blank1lvi.Tag)).fgGroupColor = Preferences.Instance.mGlobalSettings.mFgGroupColor;
                                    ((ItemProperties)(blank1lvi.Tag)).bgNotifyColor = Preferences.Instance.mGlobalSettings.mCmpLeftOnlyLeftColor;
                                    ((ItemProperties)(blank1lvi.Tag)).fgNotifyColor = ContrastColor(Preferences.Instance.mGlobalSettings.mCmpLeftOnlyLeftColor);
                                    ((ItemProperties)(blank1lvi.Tag)).bgHighLightColor = Preferences.Instance.mGlobalSettings.mCmpLeftOnlyLeftColor;
                                    ((ItemProperties)(blank1lvi.Tag)).fgHighLightColor = ContrastColor(Preferences.Instance.mGlobalSettings.mCmpLeftOnlyLeftColor);
                                    ((ItemProperties)(blank1lvi.Tag)).tabColor = tabColorLeft;
                                    ((ItemProperties)(blank1lvi.Tag)).bHighLight = false;
                                    ((ItemProperties)(blank1lvi.Tag)).bNotify = false;
                                    ((ItemProperties)(blank1lvi.Tag)).bGroup = false;
                                    ((ItemProperties)(blank1lvi.Tag)).mLineNr = count;
                                    ((ItemProperties)(blank1lvi.Tag)).mLineNrStr = ((count).ToString());

                                    // Foreground is chosen by ContrastColor from the background,
                                    // so the text stays readable on any configured colour.
                                    blank1lvi.ForeColor = ContrastColor(Preferences.Instance.mGlobalSettings.mCmpLeftOnlyLeftColor);
                                    blank1lvi.BackColor = Preferences.Instance.mGlobalSettings.mCmpLeftOnlyLeftColor;
                                    // Subitem layout: an empty column, then the aligned row
                                    // number, then the line text. The right item and the other
                                    // cases below use the same order.
                                    blank1lvi.SubItems.Add(string.Empty);
                                    blank1lvi.SubItems.Add(((count).ToString()));
                                    // SourceIndex plus the offset inside the span selects the left
                                    // line; the skip count and compare options affect matching,
                                    // and the line text is shown as stored.
                                    blank1lvi.SubItems.Add(((TextLine)oldText.GetByIndex(drs.SourceIndex + i)).Line);
                                    // This later assignment replaces the font set in the
                                    // initializer, so the row is drawn in the compare font.
                                    blank1lvi.Font = Preferences.Instance.mGlobalSettings.mCmpFont.ToFont();

                                    // Right-side partner of the same row, with the same row
                                    // number, so selection and scrolling can match rows by index.
                                    System.Windows.Forms.ListViewItem blank2lvi = new System.Windows.Forms.ListViewItem
                                    {
                                        Text = string.Empty,
                                        Name = count.ToString(),
                                        Tag = new ItemProperties(),
                                        Font = Preferences.Instance.mGlobalSettings.mFont.ToFont(),
                                        ImageIndex = 0
                                    };
                                    ((ItemProperties)(blank2lvi.Tag)).bgGroupColor = Preferences.Instance.mGlobalSettings.mBgGroupColor;
                                    ((ItemProperties)(blank2lvi.Tag)).fgGroupColor = Preferences.Instance.mGlobalSettings.mFgGroupColor;
                                    ((ItemProperties)(blank2lvi.Tag)).bgNotifyColor = Preferences.Instance.mGlobalSettings.mCmpRightOnlyLeftColor;
                                    ((ItemProperties)(blank2lvi.Tag)).fgNotifyColor = ContrastColor(Preferences.Instance.mGlobalSettings.mCmpRightOnlyLeftColor);
                                    ((ItemProperties)(blank2lvi.Tag)).bgHighLightColor = Preferences.Instance.mGlobalSettings.mCmpRightOnlyLeftColor;
                                    ((ItemProperties)(blank2lvi.Tag)).fgHighLightColor = ContrastColor(Preferences.Instance.mGlobalSettings.mCmpRightOnlyLeftColor);
                                    ((ItemProperties)(blank2lvi.Tag)).tabColor = tabColorRight;
                                    ((ItemProperties)(blank2lvi.Tag)).bHighLight = false;
                                    ((ItemProperties)(blank2lvi.Tag)).bNotify = false;
                                    ((ItemProperties)(blank2lvi.Tag)).bGroup = false;
                                    ((ItemProperties)(blank2lvi.Tag)).mLineNr = count;
                                    ((ItemProperties)(blank2lvi.Tag)).mLineNrStr = ((count).ToString());

                                    blank2lvi.ForeColor = ContrastColor(Preferences.Instance.mGlobalSettings.mCmpRightOnlyLeftColor);
                                    blank2lvi.BackColor = Preferences.Instance.mGlobalSettings.mCmpRightOnlyLeftColor;
                                    blank2lvi.SubItems.Add(string.Empty);
                                    blank2lvi.SubItems.Add(((count).ToString()));
                                    // No text on this side, because the line exists only in the
                                    // left file.
                                    blank2lvi.SubItems.Add("");
                                    blank2lvi.Font = Preferences.Instance.mGlobalSettings.mCmpFont.ToFont();

                                    // Both items are added together, which keeps the two lists the
                                    // same length.
                                    lvLeftItems.Add(blank1lvi);
                                    lvRightItems.Add(blank2lvi);

                                    // Row numbers advance once per pair, so they count aligned
                                    // rows and not line numbers in either file.
                                    count++;
                                }
                                break;
                            // Lines found only in the right file: the left item is a blank
                            // placeholder, and the right item shows the destination line.
                            case DiffResultSpanStatus.AddDestination:
                                for (int i = 0; i < drs.Length; i++)
                                {
                                    var tempResults = new GraphResults();
                                    tempResults.resultStatus = ResultStatus.Left;
                                    tempGraphResults.Add(tempResults);

                                    if (_mQuitRunningCommand)
                                    {
                                        UpdateProgress(tabLeft, 0);
                                        break;
                                    }
                                    UpdateProgress(tabLeft, (int)(progress + 50 * ((double)count / (double)leftText.Count)));

                                    System.Windows.Forms.ListViewItem blank1lvi = new System.Windows.Forms.ListViewItem
                                    {
                                        Text = string.Empty,
                                        Name = count.ToString(),
                                        Tag = new ItemProperties(),
                                        Font = Preferences.Instance.mGlobalSettings.mFont.ToFont(),
                                        ImageIndex = 0

                                    };
                                    ((ItemProperties)(blank1lvi.Tag)).bgGroupColor = Preferences.Instance.mGlobalSettings.mBgGroupColor;
                                    ((ItemProperties)(blank1lvi.Tag)).fgGroupColor = Preferences.Instance.mGlobalSettings.mFgGroupColor;
                                    ((ItemProperties)(blank1lvi.Tag)).bgNotifyColor = Preferences.Instance.mGlobalSettings.mCmpLeftOnlyRightColor;
                                    ((ItemProperties)(blank1lvi.Tag)).fgNotifyColor = ContrastColor(Preferences.Instance.mGlobalSettings.mCmpLeftOnlyRightColor);
                                    ((ItemProperties)(blank1lvi.Tag)).bgHighLightColor = Preferences.Instance.mGlobalSettings.mCmpLeftOnlyRightColor;
                                    ((ItemProperties)(blank1lvi.Tag)).fgHighLightColor = ContrastColor(Preferences.Instance.mGlobalSettings.mCmpLeftOnlyRightColor);
                                    ((ItemProperties)(blank1lvi.Tag)).tabColor = tabColorLeft;
                                    ((ItemProperties)(blank1lvi.Tag)).bHighLight = false;
                                    ((ItemProperties)(blank1lvi.Tag)).bNotify = false;
                                    ((ItemProperties)(blank1lvi.Tag)).bGroup = false;
                                    ((ItemProperties)(blank1lvi.Tag)).mLineNr = count;
                                    ((ItemProperties)(blank1lvi.Tag)).mLineNrStr = ((count).ToString());

                                    blank1lvi.ForeColor = ContrastColor(Preferences.Instance.mGlobalSettings.mCmpLeftOnlyRightColor);
                                    blank1lvi.BackColor = Preferences.Instance.mGlobalSettings.mCmpLeftOnlyRightColor;
                                    blank1lvi.SubItems.Add(string.Empty);
                                    blank1lvi.SubItems.Add(((count).ToString()));
                                    // Blank left cell for a line that exists only on the right.
                                    blank1lvi.SubItems.Add("");
                                    blank1lvi.Font = Preferences.Instance.mGlobalSettings.mCmpFont.ToFont();

                                    System.Windows.Forms.ListViewItem blank2lvi = new System.Windows.Forms.ListViewItem
                                    {
                                        Text = string.Empty,
                                        Name = count.ToString(),
                                        Tag = new ItemProperties(),
                                        Font = Preferences.Instance.mGlobalSettings.mFont.ToFont(),
                                        ImageIndex = 0
                                    };
                                    ((ItemProperties)(blank2lvi.Tag)).bgGroupColor = Preferences.Instance.mGlobalSettings.mBgGroupColor;
                                    ((ItemProperties)(blank2lvi.Tag)).fgGroupColor = Preferences.Instance.mGlobalSettings.mFgGroupColor;
                                    ((ItemProperties)(blank2lvi.Tag)).bgNotifyColor = Preferences.Instance.mGlobalSettings.mCmpRightOnlyRightColor;
                                    ((ItemProperties)(blank2lvi.Tag)).fgNotifyColor = ContrastColor(Preferences.Instance.mGlobalSettings.mCmpRightOnlyRightColor);
                                    ((ItemProperties)(blank2lvi.Tag)).bgHighLightColor = Preferences.Instance.mGlobalSettings.mCmpRightOnlyRightColor;
                                    ((ItemProperties)(blank2lvi.Tag)).fgHighLightColor = ContrastColor(Preferences.Instance.mGlobalSettings.mCmpRightOnlyRightColor);
                                    ((ItemProperties)(blank2lvi.Tag)).tabColor = tabColorRight;
                                    ((ItemProperties)(blank2lvi.Tag)).bHighLight = false;
                                    ((ItemProperties)(blank2lvi.Tag)).bNotify = false;
                                    ((ItemProperties)(blank2lvi.Tag)).bGroup = false;
                                    ((ItemProperties)(blank2lvi.Tag)).mLineNr = count;
                                    ((ItemProperties)(blank2lvi.Tag)).mLineNrStr = ((count).ToString());

                                    blank2lvi.ForeColor = ContrastColor(Preferences.Instance.mGlobalSettings.mCmpRightOnlyRightColor);
                                    blank2lvi.BackColor = Preferences.Instance.mGlobalSettings.mCmpRightOnlyRightColor;
                                    blank2lvi.SubItems.Add(string.Empty);
                                    blank2lvi.SubItems.Add(((count).ToString()));
                                    // DestIndex plus the offset selects the right line for this
                                    // row.
                                    blank2lvi.SubItems.Add(((TextLine)newText.GetByIndex(drs.DestIndex + i)).Line);
                                    blank2lvi.Font = Preferences.Instance.mGlobalSettings.mCmpFont.ToFont();

                                    lvLeftItems.Add(blank1lvi);
                                    lvRightItems.Add(blank2lvi);

                                    count++;
                                }
                                break;

                            // Unchanged lines: both sides show their own text in the equal
                            // colours, and the graph entry status is None.
                            case DiffResultSpanStatus.NoChange:
                                // Unchanged rows are taken out of the difference count at once for
                                // the whole span, before any of its rows are built.
                                _mNumdiffLines -= drs.Length;
                                for (int i = 0; i < drs.Length; i++)
                                {
                                    var tempResults = new GraphResults();
                                    tempResults.resultStatus = ResultStatus.None;
                                    tempGraphResults.Add(tempResults);

                                    if (_mQuitRunningCommand)
                                    {
                                        UpdateProgress(tabLeft, 0);
                                        break;
                                    }
                                    UpdateProgress(tabLeft, (int)(progress + 50 * ((double)count / (double)leftText.Count)));


                                    System.Windows.Forms.ListViewItem blank1lvi = new System.Windows.Forms.ListViewItem
                                    {
                                        Text = string.Empty,
                                        Name = count.ToString(),
                                        Tag = new ItemProperties(),
                                        Font = Preferences.Instance.mGlobalSettings.mFont.ToFont(),
                                        ImageIndex = 0
                                    };
                                    ((ItemProperties)(blank1lvi.Tag)).bgGroupColor = Preferences.Instance.mGlobalSettings.mBgGroupColor;
                                    ((ItemProperties)(blank1lvi.Tag)).fgGroupColor = Preferences.Instance.mGlobalSettings.mFgGroupColor;
                                    ((ItemProperties)(blank1lvi.Tag)).bgNotifyColor = Preferences.Instance.mGlobalSettings.mCmpLeftEqualColor;
                                    ((ItemProperties)(blank1lvi.Tag)).fgNotifyColor = ContrastColor(Preferences.Instance.mGlobalSettings.mCmpLeftEqualColor);
                                    ((ItemProperties)(blank1lvi.Tag)).bgHighLightColor = Preferences.Instance.mGlobalSettings.mCmpLeftEqualColor;
                                    ((ItemProperties)(blank1lvi.Tag)).fgHighLightColor = ContrastColor(Preferences.Instance.mGlobalSettings.mCmpLeftEqualColor);
                                    ((ItemProperties)(blank1lvi.Tag)).tabColor = tabColorLeft;
                                    ((ItemProperties)(blank1lvi.Tag)).bHighLight = false;
                                    ((ItemProperties)(blank1lvi.Tag)).bNotify = false;
                                    ((ItemProperties)(blank1lvi.Tag)).bGroup = false;
                                    ((ItemProperties)(blank1lvi.Tag)).mLineNr = count;
                                    ((ItemProperties)(blank1lvi.Tag)).mLineNrStr = ((count).ToString());

                                    blank1lvi.ForeColor = ContrastColor(Preferences.Instance.mGlobalSettings.mCmpLeftEqualColor);
                                    blank1lvi.BackColor = Preferences.Instance.mGlobalSettings.mCmpLeftEqualColor;
                                    blank1lvi.SubItems.Add(string.Empty);
                                    blank1lvi.SubItems.Add(((count).ToString()));
                                    // Both sides are read from their own list, so the left row
                                    // shows the left file's form of the line.
                                    blank1lvi.SubItems.Add(((TextLine)oldText.GetByIndex(drs.SourceIndex + i)).Line);
                                    blank1lvi.Font = Preferences.Instance.mGlobalSettings.mCmpFont.ToFont();

                                    System.Windows.Forms.ListViewItem blank2lvi = new System.Windows.Forms.ListViewItem
                                    {
                                        Text = string.Empty,
                                        Name = count.ToString(),
                                        Tag = new ItemProperties(),
                                        Font = Preferences.Instance.mGlobalSettings.mFont.ToFont(),
                                        ImageIndex = 0

                                    };
                                    ((ItemProperties)(blank2lvi.Tag)).bgGroupColor = Preferences.Instance.mGlobalSettings.mBgGroupColor;
                                    ((ItemProperties)(blank2lvi.Tag)).fgGroupColor = Preferences.Instance.mGlobalSettings.mFgGroupColor;
                                    ((ItemProperties)(blank2lvi.Tag)).bgNotifyColor = Preferences.Instance.mGlobalSettings.mCmpRightEqualColor;
                                    ((ItemProperties)(blank2lvi.Tag)).fgNotifyColor = ContrastColor(Preferences.Instance.mGlobalSettings.mCmpRightEqualColor);
                                    ((ItemProperties)(blank2lvi.Tag)).bgHighLightColor = Preferences.Instance.mGlobalSettings.mCmpRightEqualColor;
                                    ((ItemProperties)(blank2lvi.Tag)).fgHighLightColor = ContrastColor(Preferences.Instance.mGlobalSettings.mCmpRightEqualColor);
                                    ((ItemProperties)(blank2lvi.Tag)).tabColor = tabColorRight;
                                    ((ItemProperties)(blank2lvi.Tag)).bHighLight = false;
                                    ((ItemProperties)(blank2lvi.Tag)).bNotify = false;
                                    ((ItemProperties)(blank2lvi.Tag)).bGroup = false;
                                    ((ItemProperties)(blank2lvi.Tag)).mLineNr = count;
                                    ((ItemProperties)(blank2lvi.Tag)).mLineNrStr = ((count).ToString());

                                    blank2lvi.ForeColor = ContrastColor(Preferences.Instance.mGlobalSettings.mCmpRightEqualColor);
                                    blank2lvi.BackColor = Preferences.Instance.mGlobalSettings.mCmpRightEqualColor;
                                    blank2lvi.SubItems.Add(string.Empty);
                                    blank2lvi.SubItems.Add(((count).ToString()));
                                    blank2lvi.SubItems.Add(((TextLine)newText.GetByIndex(drs.DestIndex + i)).Line);
                                    blank2lvi.Font = Preferences.Instance.mGlobalSettings.mCmpFont.ToFont();

                                    lvLeftItems.Add(blank1lvi);
                                    lvRightItems.Add(blank2lvi);

                                    count++;
                                }
                                break;

                            // Changed lines: both sides show their text in the changed colours,
                            // and the graph entry is marked Both.
                            case DiffResultSpanStatus.Replace:
                                for (int i = 0; i < drs.Length; i++)
                                {
                                    var tempResults = new GraphResults();
                                    tempResults.resultStatus = ResultStatus.Both;
                                    tempGraphResults.Add(tempResults);

                                    if (_mQuitRunningCommand)
                                    {
                                        UpdateProgress(tabLeft, 0);
                                        break;
                                    }
                                    UpdateProgress(tabLeft, (int)(progress + 50 * ((double)count / (double)leftText.Count)));


                                    System.Windows.Forms.ListViewItem blank1lvi = new System.Windows.Forms.ListViewItem
                                    {
                                        Text = string.Empty,
                                        Name = count.ToString(),
                                        Tag = new ItemProperties(),
                                        Font = Preferences.Instance.mGlobalSettings.mFont.ToFont(),
                                        ImageIndex = 0
                                    };
                                    ((ItemProperties)(blank1lvi.Tag)).bgGroupColor = Preferences.Instance.mGlobalSettings.mBgGroupColor;
                                    ((ItemProperties)(blank1lvi.Tag)).fgGroupColor = Preferences.Instance.mGlobalSettings.mFgGroupColor;
                                    ((ItemProperties)(blank1lvi.Tag)).bgNotifyColor = Preferences.Instance.mGlobalSettings.mCmpLeftChangedColor;
                                    ((ItemProperties)(blank1lvi.Tag)).fgNotifyColor = ContrastColor(Preferences.Instance.mGlobalSettings.mCmpLeftChangedColor);
                                    ((ItemProperties)(blank1lvi.Tag)).bgHighLightColor = Preferences.Instance.mGlobalSettings.mCmpLeftChangedColor;
                                    ((ItemProperties)(blank1lvi.Tag)).fgHighLightColor = ContrastColor(Preferences.Instance.mGlobalSettings.mCmpLeftChangedColor);
                                    ((ItemProperties)(blank1lvi.Tag)).tabColor = tabColorLeft;
                                    ((ItemProperties)(blank1lvi.Tag)).bHighLight = false;
                                    ((ItemProperties)(blank1lvi.Tag)).bNotify = false;
                                    ((ItemProperties)(blank1lvi.Tag)).bGroup = false;
                                    ((ItemProperties)(blank1lvi.Tag)).mLineNr = count;
                                    ((ItemProperties)(blank1lvi.Tag)).mLineNrStr = ((count).ToString());


                                    blank1lvi.ForeColor = ContrastColor(Preferences.Instance.mGlobalSettings.mCmpLeftChangedColor);
                                    blank1lvi.BackColor = Preferences.Instance.mGlobalSettings.mCmpLeftChangedColor;
                                    blank1lvi.SubItems.Add(string.Empty);
                                    blank1lvi.SubItems.Add(((count).ToString()));
                                    blank1lvi.SubItems.Add(((TextLine)oldText.GetByIndex(drs.SourceIndex + i)).Line);
                                    blank1lvi.Font = Preferences.Instance.mGlobalSettings.mCmpFont.ToFont();

                                    System.Windows.Forms.ListViewItem blank2lvi = new System.Windows.Forms.ListViewItem
                                    {
                                        Text = string.Empty,
                                        Name = count.ToString(),
                                        Tag = new ItemProperties(),
                                        Font = Preferences.Instance.mGlobalSettings.mFont.ToFont(),
                                        ImageIndex = 0

                                    };
                                    ((ItemProperties)(blank2lvi.Tag)).bgGroupColor = Preferences.Instance.mGlobalSettings.mBgGroupColor;
                                    ((ItemProperties)(blank2lvi.Tag)).fgGroupColor = Preferences.Instance.mGlobalSettings.mFgGroupColor;
                                    ((ItemProperties)(blank2lvi.Tag)).bgNotifyColor = Preferences.Instance.mGlobalSettings.mCmpRightChangedColor;
                                    ((ItemProperties)(blank2lvi.Tag)).fgNotifyColor = ContrastColor(Preferences.Instance.mGlobalSettings.mCmpRightChangedColor);
                                    ((ItemProperties)(blank2lvi.Tag)).bgHighLightColor = Preferences.Instance.mGlobalSettings.mCmpRightChangedColor;
                                    ((ItemProperties)(blank2lvi.Tag)).fgHighLightColor = ContrastColor(Preferences.Instance.mGlobalSettings.mCmpRightChangedColor);
                                    ((ItemProperties)(blank2lvi.Tag)).tabColor = tabColorRight;
                                    ((ItemProperties)(blank2lvi.Tag)).bHighLight = false;
                                    ((ItemProperties)(blank2lvi.Tag)).bNotify = false;
                                    ((ItemProperties)(blank2lvi.Tag)).bGroup = false;
                                    ((ItemProperties)(blank2lvi.Tag)).mLineNr = count;
                                    ((ItemProperties)(blank2lvi.Tag)).mLineNrStr = ((count).ToString());

                                    blank2lvi.ForeColor = ContrastColor(Preferences.Instance.mGlobalSettings.mCmpRightChangedColor);
                                    blank2lvi.BackColor = Preferences.Instance.mGlobalSettings.mCmpRightChangedColor;
                                    blank2lvi.SubItems.Add(string.Empty);
                                    blank2lvi.SubItems.Add(((count).ToString()));
                                    blank2lvi.SubItems.Add(((TextLine)newText.GetByIndex(drs.DestIndex + i)).Line);
                                    blank2lvi.Font = Preferences.Instance.mGlobalSettings.mCmpFont.ToFont();

                                    lvLeftItems.Add(blank1lvi);
                                    lvRightItems.Add(blank2lvi);

                                    count++;
                                }

                                break;
                        }
                        k += drs.Length;
                    }

                    // Any exception thrown while filling the lists, sizing, painting or updating
                    // the status bar is discarded, so the result popup below still appears.
                    try
                    {
                        // The new rows are appended after any rows still cached, and this only
                        // happens after the loop, so the lists show nothing partial while it runs.
                        tabLeft._mLogPanel._mlistview._mItemsCache.AddRange(lvLeftItems.ToArray());
                        tabRight._mLogPanel._mlistview._mItemsCache.AddRange(lvRightItems.ToArray());
                        // Both virtual lists get their size from the right cache's count, so both
                        // show the same number of rows.
                        tabLeft._mLogPanel._mlistview.SetVirtualListSize(tabRight._mLogPanel._mlistview._mItemsCache.Count);
                        // Invalidation repaints the list so it shows the new virtual rows.
                        tabLeft._mLogPanel._mlistview.Invalidate();
                        tabRight._mLogPanel._mlistview.SetVirtualListSize(tabRight._mLogPanel._mlistview._mItemsCache.Count);
                        tabRight._mLogPanel._mlistview.Invalidate();

                        // Row 0 is selected when nothing is selected, so later code reading
                        // SelectedIndices[0] has a row.
                        if (tabLeft._mLogPanel._mlistview.SelectedIndices.Count == 0) tabLeft._mLogPanel._mlistview.SelectedIndices.Add(0);
                        if (tabRight._mLogPanel._mlistview.SelectedIndices.Count == 0) tabRight._mLogPanel._mlistview.SelectedIndices.Add(0);

                        // The bar goes back to 0 once the rows are in place.
                        UpdateProgress(tabLeft, 0);

                        // Usable height of the left tab's client area, minus one pixel, used as
                        // the bottom limit for counting visible rows.
                        int h = tabLeft.ClientRectangle.Height - 1;
                        // visibleRows is the number of rows that fit between the top visible item
                        // and the bottom of the tab.
                        int y = tabLeft._mLogPanel._mlistview.GetItemRect(tabLeft._mLogPanel._mlistview.TopItem.Index).Y;
                        // Row height is measured from row 0; every row is taken to have the same
                        // height.
                        int itemHeight = tabLeft._mLogPanel._mlistview.GetItemRect(0).Height;
                        int visibleRows = (h - y) / (itemHeight);
                        // Band height in pixels, at least 5. Example: 40 visible rows at 0.2
                        // pixels per row gives 8; with only 100 rows on a 400-pixel panel the
                        // factor is 4 and the band is 160.
                        int bandHeight = Math.Max(5, (int)(visibleRows * factor));
                        // graphPanel gets the same list both tabs share before it builds its
                        // graph.
                        graphPanel.graphResults = tabLeft.graphResults;
                        graphPanel.BuildVisualGraph();

                        // Translucent blue with alpha 128 for the visible-rows band.
                        Color brushColor = Color.FromArgb(128, 0x00, 0x00, 0xFF);

                        // When the visible rows cover the whole panel height, a fainter alpha of
                        // 60 is used instead.
                        if (bandHeight >= tabHeight)
                            brushColor = Color.FromArgb(60, 0x00, 0x00, 0xFF);

                        // The band is painted from the top of the panel on the CreateGraphics
                        // surface.
                        g.FillRectangle(new SolidBrush(brushColor), new Rectangle(0, 0, graphPanel.Width, bandHeight));
                        // The status bar follows the focused list: the left one if it has focus,
                        // otherwise the right one.
                        if (tabLeft._mLogPanel._mlistview.Focused)
                        {
                            int j = tabLeft._mLogPanel._mlistview.SelectedIndices.Count > 0 ? tabLeft._mLogPanel._mlistview.SelectedIndices[0] : 0;
                            int nofileLines = 0;
                            // The total shown is the sum of mTotalLines over every tail engine
                            // feeding this panel.
                            foreach (TailEngine tail in tabLeft._mLogPanel._mTail)
                            {
                                nofileLines += tail.mTotalLines;
                            }
                            // The selected row's stored row number is shown. Row 0, or an index
                            // outside the cache, shows 1 instead.
                            UpdateStatusBarLineNr(tabLeft, (j > 0 && j < tabLeft._mLogPanel._mlistview._mItemsCache.Count ? ((ItemProperties)tabLeft._mLogPanel._mlistview._mItemsCache[j].Tag).mLineNr : 1), nofileLines);
                        }
                        else
                        {
                            // Same lookup as above, done on the right tab when the left list is
                            // not focused.
                            int j = tabRight._mLogPanel._mlistview.SelectedIndices.Count > 0 ? tabRight._mLogPanel._mlistview.SelectedIndices[0] : 0;
                            int nofileLines = 0;
                            foreach (TailEngine tail in tabRight._mLogPanel._mTail)
                            {
                                nofileLines += tail.mTotalLines;
                            }
                            UpdateStatusBarLineNr(tabRight, (j > 0 && j < tabRight._mLogPanel._mlistview._mItemsCache.Count ? ((ItemProperties)tabRight._mLogPanel._mlistview._mItemsCache[j].Tag).mLineNr : 1), nofileLines);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                catch (Exception e)
                {
                    // Failures in the diff or row building are logged, the cursor is restored and
                    // columns are resized on both tabs. The method then returns without showing
                    // the result popup.
                    log.Error("Exception:  " + e.Message);
                    this.Cursor = Cursors.Default;
                    string ss = string.Format("{0}{1}{1}***STACK***{1}{2}", e.Message, Environment.NewLine, e.StackTrace);
                    // Column widths are refitted on both tabs even though the compare did not
                    // finish.
                    AutoResizeColumns(tabLeft, 0);
                    AutoResizeColumns(tabRight, 0);
                    return;
                }

                // Restores the cursor for the normal result path too; the error paths above
                // restore it separately.
                this.Cursor = Cursors.Default;
                string text;
                uint popupCloseDelay;
                text = String.Empty;
                popupCloseDelay = 0;
                // No differing rows, or no rows at all, means the files are equal.
                if (_mNumdiffLines == 0)
                {
                    // Only this message gets a nonzero popupCloseDelay (5000); the summary passes
                    // 0.
                    text = "Files are equal                           ";
                    popupCloseDelay = 5000;
                }
                else
                {
                    // Each "missing" label uses the other side's one-sided count. Example: 3 rows
                    // that exist only on the right (AddDestination) are lines missing on the left,
                    // so numMissedRight appears under "missing lines Left".
                    text = "Compare results:\n\n" +
                           "Number of Lines:\t" + numAdds.ToString() + "\n" +
                           "Total number of differences:\t" + _mNumdiffLines.ToString() + "\n" +
                           "Number of missing lines Left:\t" + numMissedRight.ToString() + "\n" +
                           "Number of missing lines Right:\t" + numMissedLeft.ToString();
                }
                
                // Shown centred on this form, with an OK button, the asterisk icon and the delay
                // chosen above.
                MessageBoxEx.Show(this, text, "Compare results", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, FormStartPosition.CenterParent, popupCloseDelay);
            }
        }
        /// <summary>
        /// Copies a width-by-height area from the top-left of the window's device context into a
        /// new bitmap at offset x, y, and returns it as an Image. Every GDI handle it creates or
        /// borrows is selected out, deleted or released before returning.
        /// </summary>
        public static Image CaptureWindow(IntPtr handle, int x, int y, int width, int height)
        {
            // The window DC covers the whole window, including non-client areas such as the title
            // bar, and is released with ReleaseDC below.
            var windowDc = User32.GetWindowDC(handle);

            var rectRef = new RECT();
            User32.GetWindowRect(handle, ref rectRef);

            // A memory DC and a bitmap compatible with the window DC, so BitBlt can copy pixels
            // between them.
            var dcCompatible = Gdi32.CreateCompatibleDC(windowDc);
            var capturedBitmap = Gdi32.CreateCompatibleBitmap(windowDc, width, height);

            // The bitmap must be selected into the memory DC before BitBlt can draw into it; the
            // previous object is kept so it can be put back.
            var hOld = Gdi32.SelectObject(dcCompatible, capturedBitmap);
            // The copy starts at the window's 0,0 and lands at x, y inside the bitmap, so a
            // nonzero x or y shifts the image and leaves the rest of the bitmap uncopied.
            Gdi32.BitBlt(dcCompatible, x, y, width, height, windowDc, 0, 0, SRCCOPY);
            // The original object is selected back, freeing the bitmap from the DC before the DC
            // is deleted.
            Gdi32.SelectObject(dcCompatible, hOld);

            // The memory DC is deleted because this method created it; the window DC is only
            // released because it was borrowed from the window.
            Gdi32.DeleteDC(dcCompatible);
            User32.ReleaseDC(handle, windowDc);

            // FromHbitmap makes a GDI+ copy of the bitmap, which is why the GDI bitmap can be
            // deleted right after; the caller owns the returned Image.
            var imageForReturn = Image.FromHbitmap(capturedBitmap);
            Gdi32.DeleteObject(capturedBitmap);

            return imageForReturn;
        }
    }
}
