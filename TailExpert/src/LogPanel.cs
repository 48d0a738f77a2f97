/*
 * Holds the per-tab state of a log view as public fields that the main form reads and writes
 * directly: where the log comes from, the list view that shows it, the engines that feed it, its
 * stored text, its Lua handlers and the output tabs of its filter rules. The constructor makes the
 * form a non-top-level control so that it can be placed inside a tab page. It also copies the tail
 * type into the tab properties.
 */
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace TailExpert
{
    /// <summary>The content of one log tab: its list view, its engines, its history and its properties.</summary>
    public class LogPanel : Form
    {
        public string _mFilename;
        /// <summary>
        /// Starts as an empty array rather than null, so code can enumerate the sources before any
        /// are set.
        /// </summary>
        public string[] _mSources = new string[0];
        public TailType _mTailType;
        public TabProperties _mTabProperties = new TabProperties();
        public ExtendedListView _mlistview;
        public List<TailEngine> _mTail = new List<TailEngine>();
        public List<KeyValuePair<string, string>> _mLogText = new List<KeyValuePair<string, string>>();
        public Dictionary<string, ScriptHandler> _mLuaEventHandlers = new Dictionary<string, ScriptHandler>();
        /// <summary>
        /// Keyed by a filter rule's guid; FilterLogTab stores the output tab of a "new view" rule
        /// here.
        /// </summary>
        public Dictionary<string, ExtendedTabPage> _mOutputWindows = new Dictionary<string, ExtendedTabPage>();
        public Dictionary<int, List<int>> _mGroupProperties = new Dictionary<int, List<int>>();
        public Mutex _mMutexListView = new Mutex();
        public object _mTag;
        public string _mSaveFile;
        public string _mToolTipText;
        public bool _mSaveToFile;
        /// <summary>
        /// The scroll toolbar sets this and _mPrevScroll together, so both hold the user's latest
        /// choice.
        /// </summary>
        public bool _mScroll = true;
        public bool _mPrevScroll = true;
        public bool _mPlainText = true;
        public bool _mPrintHex;
        public bool _mLoading;
        public bool _mStopLoad;
        public bool _mLogTextUpdate;
        public bool _mLuaEventScripting;
        public bool _mMuteFormatError;
        public bool _mFirstTimeResize = true;
        public int _mProgress;
        public int _mNumPrevLogMessages;

        public LogPanel(string filename, TailType tailType)
        {
            // A Form must stop being top-level before it can be added as a child control.
            TopLevel = false;
            _mFilename = filename;
            _mTailType = tailType;
            // The tail type is kept in two places, and both must change together.
            _mTabProperties.mType = tailType;
        }
    }
}
