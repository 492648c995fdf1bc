/*
 * Turns log entries into text lines and writes them to a stream that a subclass sets once through
 * Init. The first line of every entry gets a bracketed timestamp. Program and instrument entries
 * use the serializer's text settings, and error entries add the exception's message and stack
 * trace.
 */
using System;
using System.Collections;
using DRADEREX.Model3500.UI;

namespace DRADEREX.Model3500
{
	// inheritance structured just to be a little more intuitive.
	// don't 'new' this class; write your own version that inherits from here.

	public abstract class TextExperimentLog : ExperimentLog
	{
		public TextExperimentLog(ExperimentLog next) : base(next) {}

		// have to call me first.
		protected void Init(IExperimentLogTextStream stream)
		{
			// Init accepts only a non-null stream and only once; a second call throws
			// InvalidOperationException.
			if (stream == null) throw new ArgumentNullException();
			if (_stream != null) throw new InvalidOperationException();
			_stream = stream;
		}

		/// <summary>
		/// All writes go through this accessor, so logging before Init throws instead of failing on
		/// a null stream.
		/// </summary>
		private IExperimentLogTextStream stream
		{
			get
			{
				if (_stream == null) throw new InvalidOperationException("The experiment log has not been initialized.");
				return _stream;
			}
		}

		private IExperimentLogTextStream _stream = null;

		protected override void LogMessageInternal(DateTime ts, string msg)
		{
			stream.LogSingleLine(FormatFirstLine(ts, msg));
		}

		protected override void LogProgramInternal(DateTime ts, Program prog, object checkpoint)
		{
			string[] text = Serializer.Instance.BuildTextSettings(prog, checkpoint);
			// If the serializer returns no lines, nothing is written for this entry.
			if (text.Length > 0)
			{
				text[0] = FormatFirstLine(ts, text[0]);
				stream.LogMultiLine(text);
			}
		}

		protected override void LogInstrumentInternal(DateTime ts, Instrument instr)
		{
			string[] text = Serializer.Instance.BuildTextSettings(instr);
			if (text.Length > 0)
			{
				text[0] = FormatFirstLine(ts, text[0]);
				stream.LogMultiLine(text);
			}
		}

		protected override void LogErrorInternal(DateTime ts, string msg, Exception ex)
		{
			ArrayList text = new ArrayList();
			// An error entry is the stamped header, then the exception message, then one line per
			// stack-trace line; with a null exception only the header is written.
			text.Add(FormatFirstLine(ts, "ERROR: " + msg));
			if (ex != null)
			{
				text.Add(ex.Message);
				// Splitting only on '\n' leaves any '\r' at the end of each stack-trace line.
				if (ex.StackTrace != null)
					foreach (string st in ex.StackTrace.Split('\n'))
						text.Add(st);
			}
			stream.LogMultiLine((string[])text.ToArray(typeof(string)));
		}

		private string FormatFirstLine(DateTime ts, string msg)
		{
			// The "s" format is the sortable yyyy-MM-ddTHH:mm:ss pattern, with no time zone or
			// fractions.
			return "[" + ts.ToString("s") + "] " + msg;
		}
	}
}
