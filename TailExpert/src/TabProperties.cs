using System;
using System.Collections.Generic;
using System.Drawing;

namespace TailExpert
{
    /// <summary>The settings and state of one tab: format, rules, bookmarks and its source's settings.</summary>
    public class TabProperties
    {
        public TailType mType;
        public Preferences.LogFormatProperties mLogFormat = new Preferences.LogFormatProperties();
        public List<Preferences.FilterProperties> mFilter = new List<Preferences.FilterProperties>();
        public List<Preferences.FilterProperties> mNotify = new List<Preferences.FilterProperties>();
        public List<Preferences.FilterProperties> mReplace = new List<Preferences.FilterProperties>();
        public List<Preferences.DateTimeFilter> mDateTimeFilter = new List<Preferences.DateTimeFilter>();
        public List<string> mGroupConditions = new List<string>();
        public Preferences.GuardProperties mGuard = new Preferences.GuardProperties();
        public SortedDictionary<int, Preferences.Bookmark> mBookmarks = new SortedDictionary<int, Preferences.Bookmark>();
        public Dictionary<int, Preferences.CalloutProperties> mCallouts = new Dictionary<int, Preferences.CalloutProperties>();
        public List<string> mMessages = new List<string>();
        public Dictionary<Preferences.eLogLevel, long> mLevelStatistics = new Dictionary<Preferences.eLogLevel, long>();
        public Preferences.SerializableFont mFont = new Preferences.SerializableFont(Preferences.Instance.mGlobalSettings.mFont.mFamily, Preferences.Instance.mGlobalSettings.mFont.mSize);
        public Color mBgColor = Color.White;
        public Color mFgColor = Color.Black;
        public bool mReverseOrder;
        public bool mShowLineNr = true;
        public bool mAddDateTime;
        public bool mAddIdentifier;
        public string mIdentifier = string.Empty;
        public List<string> mLineEnd = new List<string> { "\n", "\r\n" };
        public Preferences.eLineEnding eLineEnd = Preferences.eLineEnding.N;
        public DateTime mPrevTimeStamp = DateTime.MinValue;
        public Preferences.SftpCredentials mSftpCredentials;
        public Preferences.AndroidAdbSettings mAdbSettings = new Preferences.AndroidAdbSettings();
        public Preferences.MQttSettings mMqttSettings = new Preferences.MQttSettings();
        public Preferences.SeggerRttSettings mSeggerRttSettings = new Preferences.SeggerRttSettings();
        public Preferences.SerialSettings mSerialSettings = new Preferences.SerialSettings();
        public int mNetworkPort = 514;
        public System.Net.Sockets.ProtocolType mProtocol = System.Net.Sockets.ProtocolType.Udp;
    }
}
