/*
 * Converts amplifier program and instrument settings to and from a settings XML element, and
 * formats them as tab-indented text lines for logs. Loading runs through LoadXmlFile, which picks
 * a Model3500 or Model3600 file object from the instrument attribute, and then ApplyXmlSettings,
 * which parses each attribute, collects every failure and throws one FileParsingException at the
 * end. Saving and logging run through BuildXmlSettings and BuildTextSettings, which ask the
 * program for changed flags and emit only the flagged parts: indices 0 to 15 for channels and 16
 * for program-wide values. The display-text attributes they write, such as monitoratext or
 * gaintext, are never read back when loading.
 */
using System;

using System.Collections;
using System.Text;
using System.Xml;

using DRADEREX.Model3500;
using DRADEREX.Model3500.UI;


namespace DRADEREX.Model3500.UI {


    public class Serializer {


        /// <summary>
        /// Each access builds a new Serializer rather than returning a cached one; the class has no
        /// fields, so calls share no state.
        /// </summary>
        public static Serializer Instance {
            get { return new Serializer(); }
        }


        /// <summary>
        /// Private, so instances come only from Instance.
        /// </summary>
        private Serializer()
        {
        }


        /// <summary>
        /// Creates the file object matching the instrument attribute, then fills its program from
        /// the same element, so format checks happen before any settings are applied.
        /// </summary>
        public IFile LoadXmlFile(XmlElement settings)
        {
            if (null == settings) {
                throw(new ArgumentNullException());
            }

            // The root must be named exactly "settings"; the comparison is case-sensitive.
            if ("settings" != settings.Name) {
                throw(new ApplicationException("Invalid data file format."));
            }

            IFile result = null;

            // GetAttribute returns an empty string when the attribute is absent, which matches
            // neither model and ends in the format error below.
            string type = settings.GetAttribute("instrument");

            // Enum ToString yields the member name, so the attribute must read exactly "Model3500"
            // or "Model3600"; "Unknown" is rejected like any other value.
            if (InstrumentType.Model3500.ToString() == type) {
                result = new Model3500FileInstrument();
            } else if (InstrumentType.Model3600.ToString() == type) {
                result = new Model3600FileInstrument();
            } else {
                throw(new ApplicationException("Invalid data file format."));
            }

            // A FileParsingException from here propagates, and the partly filled result is not
            // returned.
            ApplyXmlSettings(settings, result.Program);

            return(result);
        }


        /// <summary>
        /// Copies the settings into an existing program and never stops on a single bad value: each
        /// failure is stored in errs and all of them are thrown together once every setting has
        /// been tried.
        /// </summary>
        public void ApplyXmlSettings(XmlElement settings, Program program)
        {
            if (null == settings) {
                throw(new ArgumentNullException());
            }

            if ("settings" != settings.Name) {
                throw(new ApplicationException("Invalid data file format."));
            }

            // Settings saved for one model are refused for a program of the other model before
            // anything has been changed.
            if (program.InstrumentType.ToString() != settings.GetAttribute("instrument")) {
                throw(new ApplicationException("Incompatible instrument settings."));
            }

            // The instrument's configuration supplies the parsers that turn attribute text into
            // the program's stored values.
            InstrumentConfig cfg = program.Instrument.Configuration;

            // For a matching model exactly one of these pairs is non-null, and the switch below
            // only uses the pair for the program's own type.
            Model3500Program      p3500  = program as Model3500Program;
            Model3600Program      p3600  = program as Model3600Program;
            Model3500InstrumentConfig cfg3500 = cfg   as Model3500InstrumentConfig;
            Model3600InstrumentConfig cfg3600 = cfg   as Model3600InstrumentConfig;

            ArrayList errs = new ArrayList();

            // monitors

            try {
                // The lowercase name is tried first and the camelCase name only if that parse
                // throws; only the retry's exception is recorded, so the first failure is lost.
                program.MonitorA = cfg.ParseMonitor(settings.GetAttribute("monitora"));
            } catch {
                // try old schema
                try {
                    program.MonitorA = cfg.ParseMonitor(settings.GetAttribute("monitorA"));
                } catch (Exception ex1) {
                    errs.Add(ex1);
                }
            }

            try {
                program.MonitorB = cfg.ParseMonitor(settings.GetAttribute("monitorb"));
            } catch {
                // try old schema
                try {
                    program.MonitorB = cfg.ParseMonitor(settings.GetAttribute("monitorB"));
                } catch (Exception ex1) {
                    errs.Add(ex1);
                }
            }

            try {
                program.CalibrationGain = cfg.ParseCalGain(settings.GetAttribute("calgain"));
            } catch {
                // try old schema
                try {
                    program.CalibrationGain = cfg.ParseCalGain(settings.GetAttribute("calGain"));
                } catch (Exception ex1) {
                    errs.Add(ex1);
                }
            }

            try {
                program.CalSignalOn = cfg.ParseCalSignal(settings.GetAttribute("calstatus"));
            } catch {
                // try old schema
                try {
                    program.CalSignalOn = cfg.ParseCalSignal(settings.GetAttribute("calStatus"));
                } catch (Exception ex1) {
                    errs.Add(ex1);
                }
            }


            // instrument specific settings

            switch (program.InstrumentType) {
                // Reference bus and stim join come back as the display text written by
                // BuildXmlSettings, each with the same camelCase fallback.
                case InstrumentType.Model3500:

                    try {
                        p3500.ReferenceBusIsBNC = cfg3500.ParseReferenceBus(settings.GetAttribute("refbus"));
                    } catch {
                        // try old schema
                        try {
                            p3500.ReferenceBusIsBNC = cfg3500.ParseReferenceBus(settings.GetAttribute("refBus"));
                        } catch (Exception ex1) {
                            errs.Add(ex1);
                        }
                    }

                    try {
                        p3500.StimJoined = cfg3500.ParseStimJoined(settings.GetAttribute("stimjoin"));
                    } catch {
                        // try old schema
                        try {
                            p3500.StimJoined = cfg3500.ParseStimJoined(settings.GetAttribute("stimJoin"));
                        } catch (Exception ex1) {
                            errs.Add(ex1);
                        }
                    }

                    break;

                // Here refbus holds a numeric reference channel read with int.Parse, and neither
                // this value nor stimsource has an old-schema fallback.
                case InstrumentType.Model3600:
                    try {
                        p3600.ReferenceChannel = int.Parse(settings.GetAttribute("refbus"));
                    } catch (Exception ex1) {
                        errs.Add(ex1);
                    }

                    try {
                        p3600.IsStim1 = cfg3600.ParseStimSource(settings.GetAttribute("stimsource"));
                    } catch (Exception ex1) {
                        errs.Add(ex1);
                    }
                    
                    break;
            }


            // channel specific settings
            XmlNodeList nodes = settings.SelectNodes("channel");
            // Only direct child channel elements are visited; settings for channels without an
            // element are left untouched.
            foreach (XmlElement node in nodes) {

                // Parsed outside any try block, so a missing or non-numeric number throws
                // FormatException straight out of the method and no FileParsingException is built.
                int chan = int.Parse(node.GetAttribute("number"));
                // Numbers are one-based: number="1" sets index 0 and "16" sets index 15, while 0
                // or 17 are skipped with no error. When a number repeats, the later element's
                // values win.
                if (chan >= 1 && chan <= 16) {
                    chan--;

                    try {
                        // Each field has its own try block, so one bad value does not stop the
                        // remaining fields of the same channel.
                        program.Mode[chan] = int.Parse(node.GetAttribute("mode"));
                    } catch (Exception ex1) {
                        errs.Add(ex1);
                    }

                    try {
                        program.HighPass[chan] = int.Parse(node.GetAttribute("highpass"));
                    } catch (Exception ex1) {
                        errs.Add(ex1);
                    }

                    try {
                        program.LowPass[chan] = int.Parse(node.GetAttribute("lowpass"));
                    } catch (Exception ex1) {
                        errs.Add(ex1);
                    }

                    try {
                        program.Gain[chan] = int.Parse(node.GetAttribute("gain"));
                    } catch (Exception ex1) {
                        errs.Add(ex1);
                    }

                    try {
                        // Notch and reference are parsed by that channel's own configuration
                        // entry, not by the instrument-wide one.
                        program.NotchOn[chan] = cfg.Channels[chan].ParseNotch(node.GetAttribute("notch"));
                    } catch (Exception ex1) {
                        errs.Add(ex1);
                    }

                    try {
                        program.RefOnBus[chan] = cfg.Channels[chan].ParseChannelReference(node.GetAttribute("reference"));
                    } catch (Exception ex1) {
                        errs.Add(ex1);
                    }
                }
            }


            // Values parsed before a failure stay assigned, so when this exception is thrown the
            // program has already been partly updated.
            if (errs.Count > 0) {
                throw new FileParsingException("One or more settings could not be loaded from the file.", errs);
            }
        }


        /// <summary>
        /// Writes a complete save file: a null state is passed for the changed flags, and
        /// includeLogDetails is false, so name, serial number, TTL, control and headstage are left
        /// out.
        /// </summary>
        public XmlDocument BuildXmlFile(Program program)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<settings />");

            BuildXmlSettings(program, (XmlElement)doc.DocumentElement, null, false);

            return(doc);
        }


        /// <summary>
        /// Writes the heading and then only the parts whose changed flag is set, pairing each
        /// stored value with its display text from the configuration's option lists.
        /// </summary>
        public virtual void BuildXmlSettings(Program program, XmlElement settings, object state, bool includeLogDetails)
        {
            // Expected to hold 17 flags: 0 to 15 for channels, 16 for program-wide settings.
            bool[] changes = program.GetDataChangedFlags(state);

            Instrument            i  = program.Instrument;
            InstrumentConfig      cfg  = i.Configuration;

            Model3500Program      p3500  = program as Model3500Program;
            Model3600Program      p3600  = program as Model3600Program;
            Model3500InstrumentConfig cfg3500 = cfg     as Model3500InstrumentConfig;
            Model3600InstrumentConfig cfg3600 = cfg      as Model3600InstrumentConfig;

            // The heading is written even when no flag is set.
            BuildXmlInstrumentHeading(i, settings, includeLogDetails);

            if (changes[16]) {
                // active program settings
                settings.SetAttribute("monitora" , program.MonitorA.ToString());
                // Option lists are indexed by the stored value, so a value outside a list's range
                // throws here.
                settings.SetAttribute("monitoratext" , cfg.MonitorOptions[program.MonitorA].ToString());

                settings.SetAttribute("monitorb" , program.MonitorB.ToString());
                settings.SetAttribute("monitorbtext" , cfg.MonitorOptions[program.MonitorB].ToString());

                settings.SetAttribute("calgain" , program.CalibrationGain.ToString());
                settings.SetAttribute("calgaintext" , cfg.CalibrationGainOptions[program.CalibrationGain].ToString());

                // Only the display text is written for the cal status, and ParseCalSignal reads
                // that text back on load.
                settings.SetAttribute("calstatus" , cfg.CalibrationOnOffOptions[program.CalSignalOn].ToString());

                // instrument specific settings
                switch (program.InstrumentType) {
                    case InstrumentType.Model3500:
                        // Both attributes hold display text, which ParseReferenceBus and
                        // ParseStimJoined convert back when loading.
                        settings.SetAttribute("refbus" , cfg3500.ReferenceBusOptions[p3500.ReferenceBusIsBNC].ToString());
                        settings.SetAttribute("stimjoin" , cfg3500.StimJoinOptions[p3500.StimJoined].ToString());
                        break;

                    case InstrumentType.Model3600:
                        // The numeric reference channel goes in refbus so that int.Parse can read
                        // it back; its text goes in refbustext.
                        settings.SetAttribute("refbus" , p3600.ReferenceChannel.ToString());
                        settings.SetAttribute("refbustext" , cfg3600.ReferenceBusOptions[p3600.ReferenceChannel].ToString());
                        settings.SetAttribute("stimsource" , cfg3600.StimSourceOptions[p3600.IsStim1].ToString());
                        break;
                }

                // TTL, control and headstage attributes appear only in log output, and only when
                // the program-wide flag is set.
                if (includeLogDetails == true) {
                    BuildXmlInstrumntTTLControlHeadstage(i, settings);
                }
            }

            XmlElement chanSettings;
            // Channel elements are appended after the root's attributes, numbered one-based, so
            // index 0 becomes number="1".
            for (int chan = 0; chan < 16; chan++) {
                if (changes[chan]) {

                    chanSettings = settings.OwnerDocument.CreateElement("channel");

                    chanSettings.SetAttribute("number", (chan+1).ToString());

                    chanSettings.SetAttribute("mode", program.Mode[chan].ToString());
                    chanSettings.SetAttribute("modetext", cfg.Channels[chan].ModeOptions[program.Mode[chan]].ToString());

                    chanSettings.SetAttribute("highpass", program.HighPass[chan].ToString());
                    chanSettings.SetAttribute("highpasstext" , cfg.Channels[chan].HighPassOptions[program.HighPass[chan]].ToString());

                    chanSettings.SetAttribute("lowpass", program.LowPass[chan].ToString());
                    chanSettings.SetAttribute("lowpasstext" , cfg.Channels[chan].LowPassOptions[program.LowPass[chan]].ToString());

                    chanSettings.SetAttribute("gain", program.Gain[chan].ToString());
                    chanSettings.SetAttribute("gaintext", cfg.Channels[chan].GainOptions[program.Gain[chan]].ToString());

                    chanSettings.SetAttribute("notch" , cfg.Channels[chan].NotchOptions[program.NotchOn[chan]].ToString());
                    chanSettings.SetAttribute("reference" , cfg.Channels[chan].ChannelReferenceOptions[program.RefOnBus[chan]].ToString());

                    settings.AppendChild(chanSettings);
                }
            }
        }


        /// <summary>
        /// Builds log lines: a heading, one line per changed channel, then two program-wide lines
        /// when flag 16 is set.
        /// </summary>
        public virtual string[] BuildTextSettings(Program program, object state)
        {
            ArrayList settings = new ArrayList();
            StringBuilder txt = new StringBuilder();

            bool[] changes = program.GetDataChangedFlags(state);

            Instrument            i  = program.Instrument;
            InstrumentConfig      cfg  = i.Configuration;

            Model3500Program      p3500  = program as Model3500Program;
            Model3600Program      p3600  = program as Model3600Program;
            Model3500InstrumentConfig cfg3500 = cfg     as Model3500InstrumentConfig;
            Model3600InstrumentConfig cfg3600 = cfg      as Model3600InstrumentConfig;

            // The heading goes first but is discarded when nothing has changed.
            settings.Add(BuildTextInstrumentHeading(i));

            bool changed = false;
            for (int chan = 0; chan < 16; chan++) {
                if (changes[chan]) {
                    changed = true;

                    // A line reads, for example, "\tChannel 3 - HP: a   LP: b   Gain: c   Notch: d
                    // Ref: e   Mode: f", using each option's display text.
                    txt.Append("\tChannel "); txt.Append((chan + 1).ToString());
                    txt.Append(" - HP: ");
                    txt.Append(cfg.Channels[chan].HighPassOptions[program.HighPass[chan]].ToString());
                    txt.Append("   LP: ");
                    txt.Append(cfg.Channels[chan].LowPassOptions[program.LowPass[chan]].ToString());
                    txt.Append("   Gain: ");
                    txt.Append(cfg.Channels[chan].GainOptions[program.Gain[chan]].ToString());
                    txt.Append("   Notch: ");
                    txt.Append(cfg.Channels[chan].NotchOptions[program.NotchOn[chan]].ToString());
                    txt.Append("   Ref: ");
                    txt.Append(cfg.Channels[chan].ChannelReferenceOptions[program.RefOnBus[chan]].ToString());
                    txt.Append("   Mode: ");
                    txt.Append(cfg.Channels[chan].ModeOptions[program.Mode[chan]].ToString());

                    settings.Add(txt.ToString());
                    // Clearing the length reuses one builder for each line.
                    txt.Length = 0;
                }
            }

            if (changes[16]) {
                changed = true;

                txt.Append("\tMonitor A: "); txt.Append(cfg.MonitorOptions[program.MonitorA].ToString());
                txt.Append("    Monitor B: "); txt.Append(cfg.MonitorOptions[program.MonitorB].ToString());

                switch(program.InstrumentType) {
                    case InstrumentType.Model3500:
                        txt.Append("    Common Ref Bus: "); txt.Append(cfg3500.ReferenceBusOptions[p3500.ReferenceBusIsBNC].ToString());
                        txt.Append("    Stim Ch 9-16: "); txt.Append(cfg3500.StimJoinOptions[p3500.StimJoined].ToString());
                        break;

                    case InstrumentType.Model3600:
                        txt.Append("    Common Ref Bus: "); txt.Append(cfg3600.ReferenceBusOptions[p3600.ReferenceChannel].ToString());
                        txt.Append("    Stim: "); txt.Append(cfg3600.StimSourceOptions[p3600.IsStim1].ToString());
                        break;
                }

                settings.Add(txt.ToString());
                txt.Length = 0;

                txt.Append("\tCal Signal: ");
                txt.Append(cfg.CalibrationGainOptions[program.CalibrationGain].ToString());
                txt.Append("    Cal Status: ");
                txt.Append(cfg.CalibrationOnOffOptions[program.CalSignalOn].ToString());

                txt.Append("    ");
                // TTL, control and headstage text go on the same line as the calibration values.
                txt.Append(BuildTextInstrumentTTLControlHeadstage(i));

                settings.Add(txt.ToString());
            }

            // When no flag is set the result is an empty array rather than the lone heading.
            if (!changed) {
                return (new string[0]);
            }

            return ((string[])settings.ToArray(typeof(string)));
        }


        /// <summary>
        /// Logs an instrument by itself: heading with name and serial number, then TTL, control and
        /// headstage, with no program or channel data.
        /// </summary>
        public virtual void BuildXmlSettings(Instrument instr, XmlElement settings)
        {
            BuildXmlInstrumentHeading(instr, settings, true);
            BuildXmlInstrumntTTLControlHeadstage(instr, settings);
        }

        /// <summary>
        /// Always two lines, the second tab-indented to match the program lines.
        /// </summary>
        public virtual string[] BuildTextSettings(Instrument instr)
        {
            string[] result = new string[2];

            result[0] = this.BuildTextInstrumentHeading(instr);
            result[1] = "\t" + this.BuildTextInstrumentTTLControlHeadstage(instr);
            
            return(result);
        }


        private void BuildXmlInstrumentHeading(Instrument instr, XmlElement settings, bool includeLogDetails)
        {
            // ApplyXmlSettings does not read this version; it tells schemas apart by trying
            // lowercase and camelCase attribute names instead.
            settings.SetAttribute("schemaversion" , "2"); // schema version
            settings.SetAttribute("instrument" , instr.InstrumentType.ToString());

            if (includeLogDetails) {
                // Name and serial number are written only for logs, never into save files.
                settings.SetAttribute("instrumentname" , instr.Name.ToString());
                settings.SetAttribute("instrumentserialnumber" , instr.SerialNumber.ToString());
            }
        }


        // this one gets the full amp name for logging
        private string BuildTextInstrumentHeading(Instrument instr)
        {
            // Gives, for example, "Model3500 'X' (S/N: Y)".
            StringBuilder txt = new StringBuilder();

            txt.Append(instr.InstrumentType.ToString());
            txt.Append(" '").Append(instr.Name).Append("'");
            txt.Append(" (S/N: ").Append(instr.SerialNumber).Append(")");

            return(txt.ToString());
        }


        private void BuildXmlInstrumntTTLControlHeadstage(Instrument instr, XmlElement settings)
        {
            // Remote control decides the control attribute, and TTL state is reported only when
            // the instrument is under USB control.
            bool usb = instr.IsRemoteControl;

            if (usb) {
                settings.SetAttribute("ttl" , instr.IsTTLOn ? "On" : "Off");
            }

            settings.SetAttribute("control" , (usb ? "USB" : "Front Panel"));

            // Only a Model3600Instrument carries a headstage gain; other types omit the attribute.
            Model3600Instrument p = instr as Model3600Instrument;
            if (null != p) {
                settings.SetAttribute("headstage", p.Configuration.HeadstageGain.ToString());
            }
        }


        private string BuildTextInstrumentTTLControlHeadstage(Instrument instr)
        {
            StringBuilder txt = new StringBuilder();

            bool usb = instr.IsRemoteControl;
            if (usb) {
                txt.Append("TTL: ").Append(instr.IsTTLOn ? "On" : "Off");
            }

            // Without USB control the text starts with four spaces, because no TTL part comes
            // before it.
            txt.Append("    Control: ").Append(usb ? "USB" : "Front Panel");

            Model3600Instrument p = instr as Model3600Instrument;
            if (null != p) {
                txt.Append("    Headstage: ").Append(p.Configuration.HeadstageGain.ToString());
            }

            return(txt.ToString());
        }
    }


    /// <summary>
    /// Carries every exception gathered while loading, so the caller can report all bad settings at
    /// once.
    /// </summary>
    public class FileParsingException : ApplicationException {

        private ArrayList errors;
        public ArrayList Errors {
            get { return(errors); }
        }

        public FileParsingException(string text, ArrayList errors) : base(text)
        {
            // ReadOnly wraps the caller's list instead of copying it: Errors cannot be changed,
            // but later changes to the original list still show through.
            this.errors = ArrayList.ReadOnly(errors);
        }

    }

}
