using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DRADEREX.Model3500;
using DRADEREX.Model3500.UI;
using Xunit;

// Data.Instruments, App.Files, the provider and the device stand-in are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DRADEREX.Model3500.Tests
{
	/// <summary>Answers the presenter's questions as a test tells it to, and records them.</summary>
	public class TestDialogProvider : IDialogProvider
	{
		public Queue Answers = new Queue();
		public ArrayList Asked = new ArrayList();
		public string Filename;
		public Instrument TargetInstrument;
		public Program TargetProgram;
		public string TargetName;

		public DialogResult AskSave(bool lostControl, string name, bool allowCancel)
		{
			Asked.Add(new object[] { lostControl, name, allowCancel });
			return Answers.Count > 0 ? (DialogResult)Answers.Dequeue() : DialogResult.No;
		}

		public void SelectTargetInstrumentProgram(out Program program, out string name)
		{
			program = TargetProgram;
			name = TargetName;
		}

		public void SelectTargetInstrument(out Instrument instr) { instr = TargetInstrument; }

		public string GetSaveAsFilename(string filename, out bool cancel) { cancel = false; return Filename; }

		public string GetOpenFilename(string filename, out bool cancel) { cancel = false; return Filename; }
	}

	/// <summary>Shared steps: the instruments the stand-in plays, what happens at them, private members.</summary>
	public static class Rig
	{
		public const string Model3500Serial = "35A0417";
		public const string Model3600Serial = "36B0932";
		private static readonly string events = Path.Combine(Path.GetTempPath(), "pelvezo-events-" + Guid.NewGuid().ToString("N"));
		private static MainForm form;

		static Rig()
		{
			Environment.SetEnvironmentVariable("PELVEZO_EVENTS", events);
		}

		/// <summary>Something happens at the instrument, e.g. "panel", "ttl on", "unplug".</summary>
		public static void Happen(string serial, string what)
		{
			File.AppendAllText(events, serial + " " + what + "\n");
		}

		public static Instrument Find(string serial)
		{
			Data.Instruments.Refresh();
			foreach (Instrument instr in Data.Instruments)
				if (instr.SerialNumber == serial) return instr;
			return null;
		}

		public static void CloseFiles()
		{
			ArrayList files = new ArrayList();
			foreach (IFile file in App.Files) files.Add(file);
			foreach (IFile file in files) App.Files.Remove(file);
		}

		/// <summary>The one main window the window tests share, its polling timer off.</summary>
		public static MainForm Form
		{
			get
			{
				if (form == null)
				{
					form = new MainForm();
					Get<Timer>(form, "timer").Enabled = false;
					form.Show();
				}
				return form;
			}
		}

		public static T Get<T>(object o, string field)
		{
			return (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
		}

		public static object Call(object o, string method, params object[] args)
		{
			return o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);
		}

		public static void Click(object o, string handler)
		{
			Call(o, handler, null, EventArgs.Empty);
		}
	}
}
