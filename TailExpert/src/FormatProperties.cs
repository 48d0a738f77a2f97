/*
 * Keeps per-file format settings as a user-scoped application setting: a dictionary keyed by file
 * name whose values pair a format string with a map of column names to integers. FormatPropertySet
 * is the XML-serializable value, and FormatProperties wraps the stored dictionary with guarded
 * add, remove and replace calls that read it through the settings indexer on each call.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Configuration;


namespace TailExpert
{
    [XmlRootAttribute("FormatPropertySet")]
    public class FormatPropertySet
    {
        [XmlAttribute("Format")]
        public string Format = string.Empty;
        [XmlElement("ActiveColumns")]
        public SerializableDictionary<string, int> ActiveColumns = null;

        /// <summary>
        /// XmlSerializer needs a parameterless constructor, and this one starts with an empty
        /// format and an empty column map rather than null.
        /// </summary>
        public FormatPropertySet()
        {
            Format = string.Empty;
            ActiveColumns = new SerializableDictionary<string, int>();
        }

        /// <summary>
        /// The given map is stored as is, so a null activeColumns leaves ActiveColumns null.
        /// </summary>
        public FormatPropertySet(string format, SerializableDictionary<string, int> activeColumns)
        {
            this.Format = format;
            this.ActiveColumns = activeColumns;
        }
    }

    [XmlRootAttribute("FormatPropertyDictionary")]
    public class FormatProperties : System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Reads and writes the setting through the ApplicationSettingsBase indexer under the key
        /// "formatProperties"; the getter casts, so the stored value must be this dictionary type.
        /// </summary>
        [XmlAttribute("FormatProperties")]
        [UserScopedSettingAttribute()]
        public SerializableDictionary<string, FormatPropertySet> formatProperties
        {
            get
            {
                return ((SerializableDictionary<string, FormatPropertySet>)(this["formatProperties"]));
            }
            set
            {
                this["formatProperties"] = value;
            }
        }

        /// <summary>
        /// Keeps the first entry for a file: a second Add with the same filename leaves the stored
        /// set untouched.
        /// </summary>
        public void Add(string filename, ref FormatPropertySet propertySet)
        {
            if (!this.formatProperties.ContainsKey(filename))
            {
                this.formatProperties.Add(filename, propertySet);
            }
        }

        public void Remove(string filename, ref FormatPropertySet propertySet)
        {
            if (this.formatProperties.ContainsKey(filename))
            {
                this.formatProperties.Remove(filename);
            }
        }

        /// <summary>
        /// Only overwrites an existing entry; for a filename not yet present nothing is stored, so
        /// Add must come first.
        /// </summary>
        public void Replace(string filename, ref FormatPropertySet propertySet)
        {
            if (this.formatProperties.ContainsKey(filename))
            {
                this.formatProperties[filename] = propertySet;
            }
        }
    }

}
