/*
 * Loads a per-machine options XML document once, when the shared instance is first used, and keeps
 * it in memory. The timeout property reads and edits a child element of that document's root, and
 * nothing reaches disk until SaveData is called. A missing or unparsable file, or one with another
 * root, gives an empty root in memory, so the getter returns its default until a value is set and saved.
 */
using System;
using System.Xml;
using System.IO;

namespace DRADEREX.Model3500.UI
{
    public class MachineOptions
    {
        private const string machineOptions_EltName = "Options";
        private const string libTimeoutMilliseconds_EltName = "LibraryTimeoutMilliseconds";

        // Singleton instance 
        private static MachineOptions _instance;

        private string path;
        private string file;
        private XmlDocument xml;
        private XmlElement doc;

        internal static MachineOptions Instance
        {
            get
            {
                // The instance is created on first use, so the file is read once per process and
                // later edits to it on disk are not seen.
                if (_instance == null)
                {
                    _instance = new MachineOptions();
                }
                return _instance;
            }
        }

        internal string Filename
        {
            get { return file; }
        }

        /// <summary>
        /// Timeout of the hardware library in milliseconds. The setting is stored in Options.xml
        /// and can be changed; valid values are 50 to 2000, default is 50.
        /// </summary>
        internal int LibraryTimeoutMilliseconds
        {
            get
            {
                try
                {
                    // The XPath is relative to the root, so it matches only a direct child; a
                    // missing child makes n null, and the next line then throws into the catch.
                    XmlElement n = (XmlElement)doc.SelectSingleNode(libTimeoutMilliseconds_EltName);
                    int val = int.Parse(n.InnerText);
                    if (val >= 50 && val <= 2000)
                    {
                        return val;
                    }
                }
                catch
                {
                }
                // A missing element, non-numeric text or an out-of-range number such as 3000 all
                // end here with the default.
                return 50;
            }
            set
            {
                if (value < 50 || value > 2000)
                {
                    throw new ArgumentOutOfRangeException();
                }
                try
                {
                    // If the element is absent, n is null and setting InnerText throws, so the
                    // catch appends a new child instead.
                    XmlElement n = (XmlElement)doc.SelectSingleNode(libTimeoutMilliseconds_EltName);
                    n.InnerText = value.ToString();
                }
                catch
                {
                    XmlElement n = xml.CreateElement(libTimeoutMilliseconds_EltName);
                    n.InnerText = value.ToString();
                    doc.AppendChild(n);
                }
            }
        }

        /// <summary>
        /// Constructor to load options safely from XML file.
        /// </summary>
        private MachineOptions()
        {
            path = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Northwind Instruments\\Model 3500"
                );
            file = System.IO.Path.Combine(path, "Options.xml");
            xml = new XmlDocument();
            try
            {
                xml.Load(file);
                // The path is evaluated from the document node, so it matches the root only when
                // the root is named Options; another root is taken as an unparsable file.
                doc = (XmlElement)xml.SelectSingleNode(machineOptions_EltName);
                if (doc == null)
                {
                    throw new XmlException("No Options root element.");
                }
            }
            catch
            {
                // error loading XML doc. Make new one.
                xml = new XmlDocument();
                doc = xml.CreateElement(machineOptions_EltName);
                xml.AppendChild(doc);
            }
        }

        /// <summary>
        /// Save the data back to the XML file.
        /// </summary>
        internal void SaveData()
        {
            if (!System.IO.Directory.Exists(path))
            {
                // CreateDirectory also creates any missing parent folders.
                System.IO.Directory.CreateDirectory(path);
            }
            xml.Save(file);
        }
    }
}
