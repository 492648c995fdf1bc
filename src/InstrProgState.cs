/*
 * Holds the current instrument and program selection and keeps the two consistent. Selecting an
 * instrument clears the program, or picks the first program of a file-based instrument. Selecting
 * a program also adopts that program's instrument. Before a selected program is replaced, a
 * cancellable changing event runs. The global instrument and file lists are watched so the
 * selection is cleared when the selected instrument leaves its list.
 */
using System;
using DRADEREX.Model3500.UI;

namespace DRADEREX.Model3500
{
	/// <summary>
	/// Tracks the selected instrument (hardware or file) and the selected program,
	/// and raises events when either selection changes.
	/// </summary>
	public class InstrProgState
	{
		public event EventHandler SelectedInstrumentChanged;

		/// <summary>
		/// Raised only when a program is already selected and about to be replaced; a handler that
		/// sets Cancel stops the whole selection change.
		/// </summary>
		public event OptionalCancelEventHandler SelectedProgramChanging;
		public event EventHandler SelectedProgramChanged;

		public Instrument SelectedInstrument { get { return _instr; } }
		public Program SelectedProgram { get { return _program; } }
		public IFile SelectedFile { get { return _instr as IFile;  } }

		public bool IsInstrumentSelected { get { return (null != _instr); } }
		public bool IsProgramSelected { get { return (null != _program); } }

		public bool IsHardwareBased { get { return (_instr == null ? false : _instr.IsHardwareBased); } }
		/// <summary>
		/// File-based means the selected instrument object also implements IFile.
		/// </summary>
		public bool IsFileBased { get { return (_instr == null ? false : (null != _instr as IFile)); } }
		
		public bool IsActiveProgram { get { return _program != null && _program.IsActiveProgram; } }
		public bool IsFlashProgram { get { return _program != null && _program.IsFlashProgram; } }

		private Instrument _instr = null;
		private Program _program = null;

		public InstrProgState()
		{
			Data.Instruments.ListChanged += new EventHandler(Instruments_ListChanged);
			App.Files.ListChanged += new EventHandler(Files_ListChanged);
		}

		/// <summary>
		/// Selecting the instrument that is already selected does nothing and raises no events.
		/// </summary>
		public void SelectInstrument(Instrument instr, bool allowCancel)
		{
			if (instr != _instr)
			{
				if (IsProgramSelected)
				{
					OptionalCancelEventArgs ce = new OptionalCancelEventArgs(allowCancel);
					OnSelectedProgramChanging(ce);
					// A cancelled change returns before any field is touched, so both the
					// instrument and the program stay as they were.
					if (ce.Cancel) return;
				}

				// EnsureControl runs before the instrument is stored, so SelectedInstrumentChanged
				// handlers see an instrument that has already been set up.
				if (instr != null) instr.EnsureControl();

				_instr = instr;
				bool progChanged = (_program != null);
				_program = null;
				OnSelectedInstrumentChanged(EventArgs.Empty);

				// Because _program was just cleared, SelectProgram raises no second changing
				// event. It does raise SelectedProgramChanged. This step needs the file to have at
				// least one program.
				if (IsFileBased) SelectProgram(instr.Programs[0], allowCancel);
				else if (progChanged) OnSelectedProgramChanged(EventArgs.Empty);	// if they're both changing at once, that's not our problem.
			}
		}

		// maintains both the above instrument and the program selected concepts.
		public void SelectProgram(Program program, bool allowCancel)
		{
			if (program != _program)
			{
				if (IsProgramSelected)
				{
					OptionalCancelEventArgs ce = new OptionalCancelEventArgs(allowCancel);
					OnSelectedProgramChanging(ce);
					if (ce.Cancel) return;
				}

				_program = program;
				if (program != null && program.Instrument != _instr)
				{
					_instr = program.Instrument;
					OnSelectedInstrumentChanged(EventArgs.Empty);
				}

				OnSelectedProgramChanged(EventArgs.Empty);
			}
		}

		protected virtual void OnSelectedInstrumentChanged(EventArgs e)
		{
			if (SelectedInstrumentChanged != null) SelectedInstrumentChanged(this, e);
		}

		protected virtual void OnSelectedProgramChanged(EventArgs e)
		{
			if (SelectedProgramChanged != null) SelectedProgramChanged(this, e);
		}

		protected virtual void OnSelectedProgramChanging(OptionalCancelEventArgs e)
		{
			if (SelectedProgramChanging != null)
			{
				// Handlers are called one by one so that an exception in one does not stop the
				// others, and the first handler to cancel ends the loop.
				foreach (OptionalCancelEventHandler del in SelectedProgramChanging.GetInvocationList())
				{
					try { del(this, e); }
					catch { }		// just keep going.
					if (e.Cancel) return;
				}
			}
		}

		private void Instruments_ListChanged(object sender, EventArgs e)
		{
			if (IsHardwareBased)
			{
				InstrumentCollection instrs = Data.Instruments;
				// The instrument is kept if any list entry equals it; otherwise the selection is
				// cleared with allowCancel false.
				for (int i = 0;i < instrs.Count;i++) if (_instr.Equals(instrs[i])) return;
				SelectInstrument(null, false);
			}
		}

		private void Files_ListChanged(object sender, EventArgs e)
		{
			if (IsFileBased)
			{
				FileCollection files = App.Files;
				for (int i = 0;i < files.Count;i++) if (_instr.Equals(files[i])) return;
				SelectInstrument(null, false);
			}
		}
	}
}
