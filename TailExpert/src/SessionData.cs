/*
 * Keeps one process-wide list of file paths and stores it as XML. Callers reach it through
 * Instance, which creates the single object on first use under a lock. Load replaces the list with
 * what a file deserializes to, and Save serializes the list and writes it, creating the folder
 * first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using CommonLibrary;
using TailExpert.Properties;

namespace TailExpert
{
    public sealed class SessionData
    {
        /// <summary>
        /// Volatile, so the unlocked null check in Instance sees the object another thread built.
        /// </summary>
        private static volatile SessionData _instance;
        private static readonly object syncRoot = new Object();

        public List<string> MLoadedFiles { get; set; }

        public static SessionData Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        // A second check under the lock stops two threads that both saw null from
                        // each creating an instance.
                        if (_instance == null)
                        {
                            _instance = new SessionData();
                        }
                    }
                }
                return _instance;
            }
        }

        private SessionData()
        {
            MLoadedFiles = new List<string>();
        }

        public void Load(string filename)
        {

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                doc.Load(filename);
                // The cast needs a List<string> at the root; otherwise the catch leaves an empty
                // list.
                MLoadedFiles = (List<string>)CustomXmlDeserializer.Deserialize(doc.OuterXml, 1, new TypeConverter());
            }
            catch (Exception)
            {
                // A missing, empty or malformed session file gives an empty file list.
                MLoadedFiles = new List<string>();
            }
        }

        public void Save(string filename)
        {
            XmlDocument xmlDoc = CustomXmlSerializer.Serialize(MLoadedFiles, 1, "TailExpertSessionData");

            try
            {
                // A bare name such as "s.xml" has an empty directory part, so no folder is
                // created.
                if (filename != null && !string.IsNullOrEmpty(Path.GetDirectoryName(filename)) && !Directory.Exists(Path.GetDirectoryName(filename)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(filename));
                }
                xmlDoc.Save(filename);
            }

            catch (Exception)
            {
                MessageBox.Show("Session data could not be saved",
                Resources.MTailForm_saveSelectedToolStripMenuItem_Click_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
