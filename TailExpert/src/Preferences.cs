/*
 * Holds the program's settings as one shared Preferences instance plus many nested setting types,
 * most of them plain fields with defaults that XmlSerializer can write and read. Per-tab
 * statistics and plot data sit in dictionaries keyed by the tab object and are marked XmlIgnore,
 * so they exist only while the program runs. The shipped log formats are built once in
 * CreateDefaultLogFormats, and GlobalSettings starts with deep copies of them made through
 * LogFormatProperties.CopyFrom. Several types offer copy constructors or CopyFrom methods that
 * build new collections, so a copy can be edited without changing its source, though some members
 * are shared by reference where noted.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms.DataVisualization.Charting;
using System.Xml.Serialization;

namespace TailExpert
{
    /// <summary>
    /// The program's settings: one instance, its global settings, and the nested types that the
    /// tabs, engines and dialogs share.
    /// </summary>
    public class Preferences
    {
        /// <summary>
        /// Name of the format that has no regular expression; it is both the default mName and a
        /// key of the shipped formats.
        /// </summary>
        public const string cPlainText = "Plain text";

        /// <summary>The log formats the program ships, by name.</summary>
        public static Dictionary<string, LogFormatProperties> mDefaultLogFormats = CreateDefaultLogFormats();

        /// <summary>
        /// The one shared settings object, created after the shipped formats when Preferences is
        /// first used.
        /// </summary>
        public static Preferences Instance { get; } = new Preferences();

        public GlobalSettings mGlobalSettings = new GlobalSettings();
        /// <summary>
        /// Keyed by the tab object, so entries belong to open tabs only and are not written with
        /// the settings.
        /// </summary>
        [XmlIgnore]
        public Dictionary<ExtendedTabPage, StatisticsProperties> mStatisticsProperties = new Dictionary<ExtendedTabPage, StatisticsProperties>();
        [XmlIgnore]
        public Dictionary<ExtendedTabPage, PlotProperties> mPlotProperties = new Dictionary<ExtendedTabPage, PlotProperties>();

        public enum Side { Any, Left, Right }
        /// <summary>
        /// The declaration order is relied on: the rule panes cast a combo index straight to this
        /// type, so CONTAINS must stay 0, CONTAINSNOT 1, and so on.
        /// </summary>
        public enum eOperation { CONTAINS, CONTAINSNOT, EQUAL, NOTEQUAL, GREATER, SMALLER, GREATEREQUAL, SMALLEREQUAL, BETWEEN, BETWEENINCLUDING, OUTSIDE, OUTSIDEINCLUDING }
        /// <summary>
        /// Order matters: CreateDefaultLogFormats maps the letters V, D, I, W, E, F, S to the
        /// values 0 to 6, so V is VERBOSE and S is SILENT.
        /// </summary>
        public enum eLogLevel { VERBOSE, DEBUG, INFO, WARNING, ERROR, FATAL, SILENT }
        public enum eLineEnding { N, RN }
        public enum eAuthMethod { None = 0, Password = 1, Keyfile = 2, KeyfilePlusPassword = 3, Certificate = 4, Other = 5 }

        public class GlobalSettings
        {
            public int mNumScrollLines = 5000;
            public int mMaxLineLength = 4096;
            public bool mCalcAvgLineLength = true;
            public int mChunkSize = 65536;
            public int mFileLineThreshold = 500;
            public int mFileTimeThreshold = 250;
            public int mFileSampleTime = 250;
            public int mStreamLineThreshold = 100;
            public int mStreamTimeThreshold = 250;
            public int mStreamSampleTime = 100;
            public int mStreamReceiveTimeout = 1000;
            public int mEventLineThreshold = 100;
            public int mEventTimeThreshold = 250;
            public int mEventSampleTime = 100;

            public bool mAutoHidePanel = false;
            public bool mAutoResizeColumns = false;
            public bool mConfirmClear = true;
            public bool mFileTreeCollapsed = false;
            public bool mGridLines = false;
            public bool mVerticalGridLines = false;
            public bool mRightToLeft = false;
            public bool mLevelStatisticsFiltered = false;
            public bool mZoomLoglevelGraph = false;
            public bool mCompareIgnoreCase = false;
            public bool mCompareIgnoreWhiteSpace = false;
            public string mFormatPlaceholder = "...";

            /// <summary>
            /// Both fonts default to Courier New at 9 points, the same as SerializableFont's
            /// parameterless default.
            /// </summary>
            public SerializableFont mFont = new SerializableFont("Courier New", 9f);
            public SerializableFont mCmpFont = new SerializableFont("Courier New", 9f);
            public DifferenceEngine.DiffEngineLevel mDiffLevel = DifferenceEngine.DiffEngineLevel.Medium;

            public Color mBgColor = Color.White;
            public Color mBgGroupColor = Color.LightSteelBlue;
            public Color mFgGroupColor = Color.Black;
            public Color mHighLightBgColor = Color.Yellow;
            public Color mHighLightFgColor = Color.Black;
            public Color mCmpLeftOnlyLeftColor = Color.LightGreen;
            public Color mCmpRightOnlyLeftColor = Color.LightGray;
            public Color mCmpLeftOnlyRightColor = Color.LightGray;
            public Color mCmpRightOnlyRightColor = Color.LightSkyBlue;
            public Color mCmpLeftEqualColor = Color.White;
            public Color mCmpRightEqualColor = Color.White;
            public Color mCmpLeftChangedColor = Color.LightSalmon;
            public Color mCmpRightChangedColor = Color.LightSalmon;

            /// <summary>
            /// The statistics pane offers only Pie, Column and Bar for mStatChartType.
            /// </summary>
            public SeriesChartType mPlotChartType = SeriesChartType.Line;
            public MarkerStyle mPlotMarkerStyle = MarkerStyle.Circle;
            public SeriesChartType mStatChartType = SeriesChartType.Pie;
            public Dictionary<string, bool> mStatChartVisible = new Dictionary<string, bool>();

            /// <summary>The stored log formats; at first a copy of the shipped ones.</summary>
            public List<KeyValuePair<string, LogFormatProperties>> mLogFormatProperties = mDefaultLogFormats.Select(f =>
            {
                var copy = new LogFormatProperties();
                copy.CopyFrom(f.Value);
                return new KeyValuePair<string, LogFormatProperties>(f.Key, copy);
            }).ToList();

            public string mAdbPath = "adb";
            public bool mAdbAppend = false;
            public string mDefaultLogCatFilter = "*:V ";
            public string mDefaultLogCatFormat = "LogCatThreadTime";
            /// <summary>
            /// Taken from the system temp folder when the settings object is created.
            /// </summary>
            public string mDefaultLogCatLogPath = System.IO.Path.GetTempPath();
            public AndroidAdbSettings mAndroidAdbSettings = new AndroidAdbSettings();

            public string mLastUsedHost = string.Empty;
            public Dictionary<string, MQttSettings> mMqttSettings = new Dictionary<string, MQttSettings>();
            public Dictionary<string, SftpCredentials> mSftpCredentials = new Dictionary<string, SftpCredentials>();
        }

        /// <summary>A font that can be stored: family, size and style.</summary>
        public class SerializableFont
        {
            public string mFamily;
            public float mSize;
            public FontStyle mStyle;

            /// <summary>
            /// Parameterless constructor for XmlSerializer; it gives Courier New at 9 points until
            /// the stored values are read in.
            /// </summary>
            public SerializableFont() : this("Courier New", 9f) { }

            public SerializableFont(string family, float size, FontStyle style = FontStyle.Regular)
            {
                mFamily = family;
                mSize = size;
                mStyle = style;
            }

            public SerializableFont(Font font) : this(font.FontFamily.Name, font.Size, font.Style) { }

            public Font ToFont()
            {
                // Makes a new Font on every call; the caller owns it and is responsible for
                // disposing it.
                return new Font(mFamily, mSize, mStyle);
            }

            public bool Compare(Font font)
            {
                // True only when family name, size and style all match; a null font gives false.
                return font != null && font.FontFamily.Name == mFamily && font.Size == mSize && font.Style == mStyle;
            }
        }

        public class LogFormatProperties
        {
            /// <summary>
            /// The defaults describe plain text: no pattern, no delimiters and no columns.
            /// </summary>
            public string mName = cPlainText;
            /// <summary>Regular expression whose groups are the columns; empty for plain text.</summary>
            public string mRegEx = string.Empty;
            public string[] mSplitDelimiter = new string[0];
            public string mInsertDelimiter = " ";
            /// <summary>
            /// Maps a column name to a number; the constructor gives each named column 100, and
            /// since names are keys a repeated name is kept only once.
            /// </summary>
            public SerializableDictionary<string, int> mColumns = new SerializableDictionary<string, int>();
            public int mFirstDynamicColumnIndex = 3;
            public bool mParseTimeStamp = false;
            public bool mParseDate = false;
            /// <summary>
            /// Both column indexes start at -1, as does mLevelColumn; Logcat below sets
            /// mTimeStampColumn to 1 for formats whose second column is "Time".
            /// </summary>
            public int mTimeStampColumn = -1;
            public int mDateColumn = -1;
            public string mDateFormat = "yyyy-MM-dd";
            public string mTimeStampFormat = "HH:mm:ss.fff";
            /// <summary>
            /// Fields marked XmlIgnore are skipped by XmlSerializer, so a format read back from
            /// storage starts with them at their initial values.
            /// </summary>
            [XmlIgnore]
            public TimeSpan mTimeStampDelta = TimeSpan.Zero;
            public int mLevelColumn = -1;
            public bool mIconifyLevel = false;
            public eLogLevel mActiveLogLevel = eLogLevel.VERBOSE;
            public SerializableDictionary<string, eLogLevel> mLevelStrings = new SerializableDictionary<string, eLogLevel>();
            [XmlIgnore]
            public Dictionary<char, eLogLevel> mLevelStringsShort = new Dictionary<char, eLogLevel>();
            [XmlIgnore]
            public Dictionary<eLogLevel, bool> mLevelActive = new Dictionary<eLogLevel, bool>();
            [XmlIgnore]
            public Dictionary<eLogLevel, string> mLevelIndicator = new Dictionary<eLogLevel, string>();
            [XmlIgnore]
            public Dictionary<eLogLevel, Color> mLogLevelsColor = new Dictionary<eLogLevel, Color>();

            /// <summary>
            /// Parameterless constructor for XmlSerializer; it gives the plain-text format.
            /// </summary>
            public LogFormatProperties() { }

            public LogFormatProperties(string name, string regEx, params string[] columns)
            {
                mName = name;
                mRegEx = regEx;
                for (int i = 0; i < columns.Length; i++)
                {
                    // Each given column name gets the value 100.
                    mColumns[columns[i]] = 100;
                }
            }

            public void CopyFrom(LogFormatProperties other)
            {
                mName = other.mName;
                mRegEx = other.mRegEx;
                // The array is cloned and every collection is rebuilt, so the copy shares no array
                // or collection with other; the strings are immutable and can be shared.
                mSplitDelimiter = (string[])other.mSplitDelimiter.Clone();
                mInsertDelimiter = other.mInsertDelimiter;
                mColumns = new SerializableDictionary<string, int>(other.mColumns);
                mFirstDynamicColumnIndex = other.mFirstDynamicColumnIndex;
                mParseTimeStamp = other.mParseTimeStamp;
                mParseDate = other.mParseDate;
                mTimeStampColumn = other.mTimeStampColumn;
                mDateColumn = other.mDateColumn;
                mDateFormat = other.mDateFormat;
                mTimeStampFormat = other.mTimeStampFormat;
                mTimeStampDelta = other.mTimeStampDelta;
                mLevelColumn = other.mLevelColumn;
                mIconifyLevel = other.mIconifyLevel;
                mActiveLogLevel = other.mActiveLogLevel;
                mLevelStrings = new SerializableDictionary<string, eLogLevel>(other.mLevelStrings);
                mLevelStringsShort = new Dictionary<char, eLogLevel>(other.mLevelStringsShort);
                mLevelActive = new Dictionary<eLogLevel, bool>(other.mLevelActive);
                mLevelIndicator = new Dictionary<eLogLevel, string>(other.mLevelIndicator);
                mLogLevelsColor = new Dictionary<eLogLevel, Color>(other.mLogLevelsColor);
            }
        }

        /// <summary>
        /// Builds the shipped formats: plain text, three LogCat layouts that share one level setup,
        /// and a tab-separated EventLog format.
        /// </summary>
        private static Dictionary<string, LogFormatProperties> CreateDefaultLogFormats()
        {
            var formats = new Dictionary<string, LogFormatProperties>();
            // Plain text uses every default, so it has no pattern and no columns.
            formats[cPlainText] = new LogFormatProperties();

            var levels = new[] { "V", "D", "I", "W", "E", "F", "S" };
            // levels and colors run in parallel with eLogLevel, entry i belonging to (eLogLevel)i,
            // so "E" maps to ERROR and is shown in red.
            var colors = new[] { Color.Gray, Color.Blue, Color.Green, Color.Orange, Color.Red, Color.DarkRed, Color.Black };
            // Local helper for the formats whose lines carry a level letter; levelColumn is the
            // index of "Level" among the column names passed.
            LogFormatProperties Logcat(string name, string regEx, int levelColumn, params string[] columns)
            {
                var f = new LogFormatProperties(name, regEx, columns) { mLevelColumn = levelColumn, mIconifyLevel = true };
                // Example: LogCatThreadTime and LogCatTime list "Date", "Time", … so their
                // timestamp is parsed from column 1, while LogCatBrief has "Tag" there and parses
                // none.
                if (columns[1] == "Time")
                {
                    f.mParseTimeStamp = true;
                    f.mTimeStampColumn = 1;
                }
                for (int i = 0; i < levels.Length; i++)
                {
                    f.mLevelStrings[levels[i]] = (eLogLevel)i;
                    // The short map is keyed by the letter's first character, which here is the
                    // whole letter, so 'W' maps to WARNING.
                    f.mLevelStringsShort[levels[i][0]] = (eLogLevel)i;
                    // Every level starts marked active.
                    f.mLevelActive[(eLogLevel)i] = true;
                    f.mLevelIndicator[(eLogLevel)i] = levels[i];
                    f.mLogLevelsColor[(eLogLevel)i] = colors[i];
                }
                return f;
            }
            // Seven groups give Date, Time, Pid, Tid, Level, Tag and Message; Level is the fifth
            // group, so its column index is 4.
            formats["LogCatThreadTime"] = Logcat("LogCatThreadTime", @"^(\d\d-\d\d)\s+(\d\d:\d\d:\d\d\.\d+)\s+(\d+)\s+(\d+)\s+([VDIWEFS])\s+(.*?):\s?(.*)$", 4, "Date", "Time", "Pid", "Tid", "Level", "Tag", "Message");
            // Four groups give Level, Tag, Pid and Message; the level is the first column, index
            // 0.
            formats["LogCatBrief"] = Logcat("LogCatBrief", @"^([VDIWEFS])/(.*?)\(\s*(\d+)\):\s?(.*)$", 0, "Level", "Tag", "Pid", "Message");
            // Six groups; Level comes after Date and Time, at index 2.
            formats["LogCatTime"] = Logcat("LogCatTime", @"^(\d\d-\d\d)\s+(\d\d:\d\d:\d\d\.\d+)\s+([VDIWEFS])/(.*?)\(\s*(\d+)\):\s?(.*)$", 2, "Date", "Time", "Level", "Tag", "Pid", "Message");
            // Four tab-separated fields and no level setup, because this format is not built
            // through Logcat.
            formats["EventLog"] = new LogFormatProperties("EventLog", @"^(\S+ \S+)\t(\w+)\t(.*?)\t(.*)$", "Time", "Type", "Source", "Message");
            return formats;
        }

        public class FilterProperties
        {
            public bool mActive = true;
            public string mColumn = "All Columns";
            /// <summary>
            /// Every new rule gets its own id.
            /// </summary>
            public string mGuid = Guid.NewGuid().ToString();
            public string mFind = string.Empty;
            public string mFindDisplayString = string.Empty;
            public string mReplace = string.Empty;
            public eOperation mOperation = eOperation.CONTAINS;
            public bool mInvert;
            public bool mMatchCase;
            public bool mRegEx;
            public bool mShowOnlyMatch;
            public bool mNewView;
            public bool mLastMatch;
            public int mMatchCount;
            /// <summary>
            /// The colours are stored as ints through the Argb properties below; Color.Yellow, for
            /// example, is stored as -256 (0xFFFFFF00).
            /// </summary>
            [XmlIgnore]
            public Color mBgColor = Color.Yellow;
            [XmlIgnore]
            public Color mFgColor = Color.Black;
            /// <summary>
            /// The setter rebuilds the colour from its ARGB value.
            /// </summary>
            public int mBgColorArgb { get { return mBgColor.ToArgb(); } set { mBgColor = Color.FromArgb(value); } }
            public int mFgColorArgb { get { return mFgColor.ToArgb(); } set { mFgColor = Color.FromArgb(value); } }
        }

        public class Bookmark
        {
            public int lineNr;
            /// <summary>
            /// Parameterless constructor for the serializer.
            /// </summary>
            public Bookmark() { }
            public Bookmark(int line) { lineNr = line; }
        }

        public class CalloutProperties
        {
            public string mText = string.Empty;
            public string mHash = string.Empty;
        }

        public class MyMatch
        {
            public int Index;
            public int Length;
        }

        public class DateTimeFilter
        {
            public bool mActive = true;
            public DateTime mFrom = DateTime.MinValue;
            public DateTime mTo = DateTime.MaxValue;
        }

        public class GuardEvent
        {
            public bool mActive = true;
            public bool mTimerEvent;
            public bool mAutoReset = true;
            public DateTime mRefTime = DateTime.Now;
            /// <summary>
            /// Both times start at the moment of construction; GuardForm.AddEvent sets its own
            /// values.
            /// </summary>
            public DateTime mTimeout = DateTime.Now;
            public TimeSpan mTimeRemaining;
            /// <summary>
            /// A new event waits 10 seconds unless given another reload time.
            /// </summary>
            public TimeSpan mTimeoutReload = TimeSpan.FromSeconds(10);
            public string mName = string.Empty;
            public string mGuid = Guid.NewGuid().ToString();

            public GuardEvent() { }

            /// <summary>
            /// Copies every field, mGuid included, so the copy has the same key as the original in
            /// a guard's mEvents.
            /// </summary>
            public GuardEvent(GuardEvent other)
            {
                mActive = other.mActive;
                mTimerEvent = other.mTimerEvent;
                mAutoReset = other.mAutoReset;
                mRefTime = other.mRefTime;
                mTimeout = other.mTimeout;
                mTimeRemaining = other.mTimeRemaining;
                mTimeoutReload = other.mTimeoutReload;
                mName = other.mName;
                mGuid = other.mGuid;
            }
        }

        public class GuardProperties
        {
            /// <summary>
            /// The guard pane keeps this equal to "any event active" whenever it changes an event.
            /// </summary>
            public bool mActive;
            /// <summary>
            /// Keyed by each event's mGuid.
            /// </summary>
            public SerializableDictionary<string, GuardEvent> mEvents = new SerializableDictionary<string, GuardEvent>();
        }

        public class Statistics
        {
            public bool mEnabled = true;
            public string mFind = string.Empty;
            /// <summary>
            /// Its length is the count the statistics pane shows for the keyword.
            /// </summary>
            public List<int> mDot = new List<int>();
        }

        public class StatisticsProperties
        {
            public Dictionary<string, Statistics> mStatistics = new Dictionary<string, Statistics>();

            /// <summary>
            /// Empties every keyword's hits but keeps the keywords and their enabled marks.
            /// </summary>
            public void ResetCounters()
            {
                foreach (var s in mStatistics.Values)
                {
                    s.mDot.Clear();
                }
            }
        }

        public class PlotSettings
        {
            public bool mActive = true;
            public string mName = string.Empty;
            public string mRegEx = string.Empty;
            public string mColumn = string.Empty;
        }

        public class PlotItems
        {
            public string mGuid = Guid.NewGuid().ToString();
            /// <summary>
            /// Keyed by rule name, like mPlotSettings; each value pairs a string with a list of
            /// points, whose length is the point count the plot pane shows.
            /// </summary>
            public Dictionary<string, KeyValuePair<string, List<KeyValuePair<int, object>>>> mDataset = new Dictionary<string, KeyValuePair<string, List<KeyValuePair<int, object>>>>();
        }

        public class PlotProperties
        {
            public PlotItems mPlotItems = new PlotItems();
            /// <summary>
            /// Maps a rule name to its rule; the plot pane uses the same key in mDataset.
            /// </summary>
            public Dictionary<string, PlotSettings> mPlotSettings = new Dictionary<string, PlotSettings>();
        }

        public class AuthenticationSettings
        {
            public string Username = string.Empty;
            public string Password = string.Empty;
            /// <summary>
            /// A new instance uses password authentication unless told otherwise.
            /// </summary>
            public eAuthMethod AuthMethod = eAuthMethod.Password;
            public byte[] PrivateKeyFile;

            public AuthenticationSettings() { }

            public AuthenticationSettings(string user, string password)
            {
                Username = user;
                Password = password;
            }

            /// <summary>
            /// Copies the name, password and method; PrivateKeyFile is the same array, not a copy.
            /// </summary>
            public AuthenticationSettings(AuthenticationSettings other) : this(other.Username, other.Password)
            {
                AuthMethod = other.AuthMethod;
                PrivateKeyFile = other.PrivateKeyFile;
            }
        }

        public class ProxySettings
        {
            public string Host = string.Empty;
            /// <summary>
            /// Port 8080 and no proxy type by default.
            /// </summary>
            public int Port = 8080;
            public Renci.SshNet.ProxyTypes ProxyType = Renci.SshNet.ProxyTypes.None;
            public string Username = string.Empty;
            public string Password = string.Empty;
            public bool UseSystemProxy;
        }

        public class SftpCredentials
        {
            public string Host = string.Empty;
            public int Port = 22;
            public string LastUsedPath { get; set; } = ".";
            public AuthenticationSettings Authentication = new AuthenticationSettings();
            public ProxySettings Proxy = new ProxySettings();

            public SftpCredentials() { }

            public SftpCredentials(SftpCredentials other)
            {
                Host = other.Host;
                Port = other.Port;
                LastUsedPath = other.LastUsedPath;
                // New authentication and proxy objects, so editing a copy leaves the original
                // unchanged.
                Authentication = new AuthenticationSettings(other.Authentication);
                Proxy = new ProxySettings { Host = other.Proxy.Host, Port = other.Proxy.Port, ProxyType = other.Proxy.ProxyType, Username = other.Proxy.Username, Password = other.Proxy.Password, UseSystemProxy = other.Proxy.UseSystemProxy };
            }
        }

        public class MQttSettings
        {
            public string mHost = "127.0.0.1";
            /// <summary>
            /// Defaults: the local host on port 1883 over TCP, with mSecure off.
            /// </summary>
            public int mPort = 1883;
            public bool mTCP = true;
            public bool mSecure;
            /// <summary>
            /// Starts with no authentication, unlike the Password default of
            /// AuthenticationSettings.
            /// </summary>
            public AuthenticationSettings mAuthentication = new AuthenticationSettings { AuthMethod = eAuthMethod.None };
            public List<string> mTopics = new List<string>();
            public string mLastUsedTopic = string.Empty;
            /// <summary>
            /// The certificates are not stored, and copies share them by reference.
            /// </summary>
            [XmlIgnore]
            public X509Certificate mCaCertificate;
            [XmlIgnore]
            public X509Certificate mClientCertificate;

            /// <summary>
            /// Both properties pass through to mAuthentication, so they read and write the same
            /// values as its Username and Password.
            /// </summary>
            public string mUsername { get { return mAuthentication.Username; } set { mAuthentication.Username = value; } }
            public string mPassword { get { return mAuthentication.Password; } set { mAuthentication.Password = value; } }

            public MQttSettings() { }

            public MQttSettings(MQttSettings other)
            {
                mHost = other.mHost;
                mPort = other.mPort;
                mTCP = other.mTCP;
                mSecure = other.mSecure;
                // Authentication and topics become new objects; the certificates are shared.
                mAuthentication = new AuthenticationSettings(other.mAuthentication);
                mTopics = new List<string>(other.mTopics);
                mLastUsedTopic = other.mLastUsedTopic;
                mCaCertificate = other.mCaCertificate;
                mClientCertificate = other.mClientCertificate;
            }
        }

        public class SeggerRttSettings
        {
            /// <summary>
            /// The client object is not stored.
            /// </summary>
            [XmlIgnore]
            public PrimS.Telnet.Client mClient;
            public string mHost = "127.0.0.1";
            /// <summary>
            /// Defaults: the local host, port 19021, channel 0.
            /// </summary>
            public int mPort = 19021;
            public int mChannel = 0;
            public string mRTTAddress = string.Empty;
            public bool mAuto = true;
            public bool mSaveToFile;
            public bool mAppend;
            public string mSaveFileName = string.Empty;
            public int mConnectionDestroyedDelay = 1000;
            /// <summary>
            /// The line end defaults to a single "\n"; being a list, it can hold several.
            /// </summary>
            public List<string> mLineEnd = new List<string> { "\n" };

            public void CopyFrom(SeggerRttSettings other)
            {
                // The client is shared, not copied, so both settings refer to one client object;
                // mLineEnd becomes a new list.
                mClient = other.mClient;
                mHost = other.mHost;
                mPort = other.mPort;
                mChannel = other.mChannel;
                mRTTAddress = other.mRTTAddress;
                mAuto = other.mAuto;
                mSaveToFile = other.mSaveToFile;
                mAppend = other.mAppend;
                mSaveFileName = other.mSaveFileName;
                mConnectionDestroyedDelay = other.mConnectionDestroyedDelay;
                mLineEnd = new List<string>(other.mLineEnd);
            }
        }

        public class SerialSettings
        {
            public string mPortName = string.Empty;
            /// <summary>
            /// Defaults: 115200 baud, 8 data bits, no parity, one stop bit and no handshake.
            /// </summary>
            public int mBaudRate = 115200;
            public int mDataBits = 8;
            public System.IO.Ports.Parity mParity = System.IO.Ports.Parity.None;
            public System.IO.Ports.StopBits mStopBits = System.IO.Ports.StopBits.One;
            public System.IO.Ports.Handshake mHandshake = System.IO.Ports.Handshake.None;
            public string mLineEnd = "\n";
        }

        public class AndroidAdbSettings
        {
            /// <summary>
            /// An insertion-ordered alias table that is not stored.
            /// </summary>
            [XmlIgnore]
            public OrderedDictionary mDeviceAlias = new OrderedDictionary();

            public void CopyFrom(AndroidAdbSettings other)
            {
                // The new table keeps the source's order, while its keys and values are the same
                // objects as in the source.
                mDeviceAlias = new OrderedDictionary();
                foreach (System.Collections.DictionaryEntry e in other.mDeviceAlias)
                {
                    mDeviceAlias.Add(e.Key, e.Value);
                }
            }
        }
    }
}
