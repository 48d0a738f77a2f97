
/*
 * Holds the settings and UI objects of one tail session in public fields that the constructor
 * fills. The ref parameters are reference types, so each field stores the same object the caller
 * passed. If the caller later assigns a new object to its variable, the field still points to the
 * old one.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace TailExpert
{
    class TailProperties
    {
        public TailProperties(string path, string filename, string formatName, string[] formatDelimiter, string format, string trigger,
                                ref ScriptHandler luaEventHandler, ref TailEngine tail, ref ExtendedListView listView, ref System.Windows.Forms.TabPage tabPage,
                                ref List<string> logtext, ref SerializableDictionary<string, int> columnItems)
        {
            _mPath = path;
            _mFilename = filename;
            _mFormatName = formatName;
            _mFormatDelimiter = formatDelimiter;
            _mFormat = format;
            _mTrigger = trigger;
            _mLuaEventHandler = luaEventHandler;
            _mTail = tail;
            _mListView = listView;
            _mTabPage = tabPage;
            _mLogText = logtext;
            _mColumnItems = columnItems;
        }
        public string _mFilename = string.Empty;
        public string _mPath = string.Empty;
        public string _mFormatName = string.Empty;
        public string[] _mFormatDelimiter;
        public string _mFormat = string.Empty;
        public string _mTrigger = string.Empty;
        /// <summary>
        /// The constructor does not set this field, so it starts as false until other code assigns
        /// it.
        /// </summary>
        public bool _mLuaEventScripting;
        public ScriptHandler _mLuaEventHandler;
        public TailEngine _mTail;
        public ExtendedListView _mListView;
        public TabPage _mTabPage;
        public List<string> _mLogText;
        public SerializableDictionary<string, int> _mColumnItems;
    }
}
