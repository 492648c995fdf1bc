/*
 * Per-user options kept as child elements of an Options root in an XML file under the application
 * data folder. The singleton loads the file on first access. Properties read and write elements of
 * the in-memory document, and nothing reaches disk until SaveData is called.
 */
using System;
using System.Xml;
using System.IO;

namespace DRADEREX.Model3500.UI
{
    /// <summary>
    /// Options of the current user, kept in an XML file in the user's application data folder
    /// the way MachineOptions keeps the options of this computer.
    /// </summary>
    public class UserOptions
    {
        private const string userOptions_EltName = "Options";
        private const string includeXmlRootNode_EltName = "IncludeXmlRootNodeInExperimentLog";

        private static UserOptions _instance;

        private string path;
        private string file;
        private XmlDocument xml;
        private XmlElement doc;

        internal static UserOptions Instance
        {
            get
            {
                // Created on first use, so the file is read once; clearing _instance makes the
                // next access read it again.
                if (_instance == null)
                {
                    _instance = new UserOptions();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Whether an XML experiment log wraps its entries in one root node; default is true.
        /// </summary>
        internal bool IncludeXmlRootNodeInExperimentLog
        {
            get
            {
                XmlElement n = (XmlElement)doc.SelectSingleNode(includeXmlRootNode_EltName);
                // A missing element counts as true. Only the exact text "False", which the setter
                // writes for false, turns the option off.
                return n == null || n.InnerText != bool.FalseString;
            }
            set
            {
                XmlElement n = (XmlElement)doc.SelectSingleNode(includeXmlRootNode_EltName);
                if (n == null)
                {
                    // The element is created on the first set, so a fresh document gains it only
                    // when the option is written.
                    n = xml.CreateElement(includeXmlRootNode_EltName);
                    doc.AppendChild(n);
                }
                n.InnerText = value.ToString();
            }
        }

        private UserOptions()
        {
            path = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Northwind Instruments\\Model 3500"
                );
            file = System.IO.Path.Combine(path, "Options.xml");
            xml = new XmlDocument();
            // Any failure here falls back to an empty Options document, and the defaults then
            // apply. That covers a missing file, malformed XML or a root other than Options.
            try
            {
                xml.Load(file);
                doc = (XmlElement)xml.SelectSingleNode(userOptions_EltName);
                if (doc == null)
                {
                    throw new XmlException("No Options root element.");
                }
            }
            catch
            {
                xml = new XmlDocument();
                doc = xml.CreateElement(userOptions_EltName);
                xml.AppendChild(doc);
            }
        }

        internal void SaveData()
        {
            // The folder may not exist yet on the first save, and Save would fail without it;
            // CreateDirectory does nothing if the folder is already there.
            System.IO.Directory.CreateDirectory(path);
            xml.Save(file);
        }
    }
}
