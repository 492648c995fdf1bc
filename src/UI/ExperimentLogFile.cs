/*
 * Writes experiment log entries to a stream, either as plain text lines or as XML entry elements.
 * TextExperimentLogFile wraps the stream in a StreamWriter and passes itself to the base class's
 * Init, while XmlExperimentLogFile overrides the base class's Log...Internal hooks and writes each
 * entry through an XmlTextWriter. Both own the stream they are given: Close closes the writer, and
 * with it the stream, then drops both references, so no logging may follow Close. Dispose routes
 * to Close and swallows its errors.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

using DRADEREX.Model3500;
using DRADEREX.Model3500.UI;


namespace DRADEREX.Model3500.UI {


    public interface IExperimentLogTextStream {

        void Close();

        void LogSingleLine(string str);
        void LogMultiLine(string[] str);
    }


    public class TextExperimentLogFile : TextExperimentLog, IExperimentLogTextStream {

        private Stream _fs;
        private StreamWriter _sw;


        public TextExperimentLogFile(ExperimentLog next, Stream fs) : base(next)
        {
            _fs = fs;
            // StreamWriter defaults to UTF-8; closing it also closes _fs.
            _sw = new StreamWriter(_fs);

            Init(this);
        }


        /// <summary>
        /// The empty catch keeps a failing Close, such as a second one after the writer was set to
        /// null, from escaping Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try {
                Close();
            } catch {
            }

            if (disposing) {
                GC.SuppressFinalize(this);
            }
        }


        /// <summary>
        /// base.Close runs first, while the writer is still open.
        /// </summary>
        public override void Close()
        {
            base.Close();

            _sw.Close();

            _sw = null;
            _fs = null;
        }


        /// <summary>
        /// The interface's Close goes through Dispose(true), so finalization is suppressed as well.
        /// </summary>
        void IExperimentLogTextStream.Close() 
        {
            this.Dispose(true);
        }

        void IExperimentLogTextStream.LogSingleLine(string str)
        {
            // No flush here; the line may stay buffered until a multi-line write or Close.
            _sw.WriteLine(str);
        }

        void IExperimentLogTextStream.LogMultiLine(string[] str)
        {
            foreach (string s in str) {
                _sw.WriteLine(s);
            }

            // One flush after the whole batch rather than after each line.
            _sw.Flush();
        }


    }


    public class XmlExperimentLogFile : ExperimentLog {

        /// <summary>
        /// When true, this log owns the enclosing ExperimentLog element; when false, entries are
        /// written as sibling fragments with no root.
        /// </summary>
        private bool _rootNode;
        private FileStream _fs;
        private XmlTextWriter _xtw;


        public XmlExperimentLogFile(ExperimentLog next, FileStream fs, bool rootNode) : base(next)
        {
            _rootNode = rootNode;
            _fs = fs;
            _xtw = new XmlTextWriter(_fs, System.Text.Encoding.UTF8);

            if (_rootNode) {
                _xtw.WriteStartElement("ExperimentLog");
            }
        }


        protected override void Dispose(bool disposing)
        {
            try {
                Close();
            } catch {
            }

            if (disposing) {
                GC.SuppressFinalize(this);
            }
        }


        public override void Close()
        {
            base.Close();

            // Closes the root element only if the constructor opened it.
            if (_rootNode) {
                _xtw.WriteEndElement();
            }

            _xtw.Close();

            _xtw = null;
            _fs = null;
        }


        protected override void LogMessageInternal(DateTime ts, string msg)
        {
            _xtw.WriteStartElement("entry");

            // The "s" format gives sortable local time, yyyy-MM-ddTHH:mm:ss, with no offset.
            _xtw.WriteElementString("timestamp", ts.ToString("s"));
            _xtw.WriteElementString("message", msg);
            _xtw.WriteEndElement();

            // Flushing each entry leaves the file readable while logging continues.
            _xtw.Flush();
        }

        protected override void LogProgramInternal(DateTime ts, Program prog, object checkpoint)
        {
            // A scratch document is needed because XmlDocument is the only way to create the
            // element that the serializer fills.
            XmlDocument doc = new XmlDocument();
            XmlElement settings = doc.CreateElement("settings");

            // The checkpoint goes in as the changed-flags state, and log details are included.
            Serializer.Instance.BuildXmlSettings(prog, settings, checkpoint, true);

            RenderSettingsEntry(ts, settings);
        }

        protected override void LogInstrumentInternal(DateTime ts, Instrument instr)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement settings = doc.CreateElement("settings");

            Serializer.Instance.BuildXmlSettings(instr, settings);

            RenderSettingsEntry(ts, settings);
        }

        protected override void LogErrorInternal(DateTime ts, string msg, Exception ex)
        {
            _xtw.WriteStartElement("entry");

            _xtw.WriteElementString("timestamp", ts.ToString("s"));
            _xtw.WriteElementString("message", msg);
            // Error and stack-trace elements appear only when an exception is given.
            if (ex != null) {
                _xtw.WriteElementString("error", ex.Message);
                _xtw.WriteElementString("stacktrace", ex.StackTrace);
            }

            _xtw.WriteEndElement();

            _xtw.Flush();
        }


        private void RenderSettingsEntry(DateTime ts, XmlElement settings)
        {
            _xtw.WriteStartElement("entry");

            _xtw.WriteElementString("timestamp", ts.ToString("s"));
            // WriteRaw copies the markup unchanged, so the settings element is inserted without
            // escaping.
            _xtw.WriteRaw(settings.OuterXml);

            _xtw.WriteEndElement();

            _xtw.Flush();
        }

    }
}
