using System.IO;
using System.Xml.Serialization;

namespace TailExpert
{
    /// <summary>What a tab was opened from, and its format, as File > Save session writes it.</summary>
    public class SessionDetails
    {
        public TailType mType;
        public string[] mSources;
        public string mLogFormat;
        public Preferences.Side mSide;
        public bool mAddTimeStamp;
        public bool mAddIdentifier;
        public string mIdentifier;
    }

    /// <summary>The open tabs of this run, keyed by tab name.</summary>
    public class Session
    {
        public static Session Instance { get; } = new Session();

        public SerializableDictionary<string, SessionDetails> MSessionData = new SerializableDictionary<string, SessionDetails>();

        public void Save(string filename)
        {
            using (var stream = File.Create(filename))
            {
                new XmlSerializer(typeof(Session)).Serialize(stream, this);
            }
        }
    }
}
