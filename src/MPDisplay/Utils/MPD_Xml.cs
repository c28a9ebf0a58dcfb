namespace MPDisplay.Utils {
    using System;
    using System.IO;
    using System.Xml.Linq;

    /// <summary>
    /// Reads a settings file of the form root/section/entry, the entry's text being its value. A
    /// missing file, section or entry, or a value that does not parse, gives the default.
    /// </summary>
    public class MPD_Xml : IDisposable {
        private XElement root;

        public MPD_Xml(string path) {
            if(File.Exists(path)) {
                this.root = XDocument.Load(path).Root;
            }
        }

        public string GetValueAsString(string section, string entry, string defaultValue) {
            XElement sectionElement = this.root == null ? null : this.root.Element(section);
            XElement entryElement = sectionElement == null ? null : sectionElement.Element(entry);
            return entryElement == null ? defaultValue : entryElement.Value;
        }

        public bool GetValueAsBool(string section, string entry, bool defaultValue) {
            bool value;
            return bool.TryParse(this.GetValueAsString(section, entry, null), out value) ? value : defaultValue;
        }

        public int GetValueAsInt(string section, string entry, int defaultValue) {
            int value;
            return int.TryParse(this.GetValueAsString(section, entry, null), out value) ? value : defaultValue;
        }

        public void Dispose() {
        }
    }
}
