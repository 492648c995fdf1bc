/*
 * Handles the main form's program commands (open, save, close, run on an instrument, download to
 * an instrument) on top of the selection state inherited from InstrProgState. A dirty program
 * passes through PrepareToCloseProgram, which asks the dialog provider to save, discard or cancel.
 * SaveProgram then chooses a route: a file instrument saves its file, a program on a non-remote
 * instrument goes to a new file, and a program on a remote-controlled instrument is saved in
 * place. Most operations take an allowCancel flag and report through an out parameter, which they
 * force to false when cancelling is not allowed. Every instrument's StatusChanged is watched so
 * the selection is dropped when the selected instrument leaves remote control.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.Collections;

namespace DRADEREX.Model3500.UI
{
	public class MainFormPresenter : InstrProgState
	{
        // Fields
		private IDialogProvider _dp;
		private Control _ctl;

        // Properties
		public bool IsRunOnInstrumentEnabled { get {
			// Needs a selected program. With exactly one instrument, it also needs that program
			// not to be the active one. With two or more instruments, the other target can be
			// chosen in the dialog. With zero instruments it is false.
			return IsProgramSelected && (1 == Data.Instruments.Count
				? !IsActiveProgram
				: Data.Instruments.Count > 1); } }
		public bool IsDownloadToInstrumentEnabled { get {
			return IsProgramSelected && Data.Instruments.Count > 0; } }
		public bool IsSelectAllEnabled { get {
			return IsProgramSelected; } }
		public bool IsDeselectAllEnabled { get {
			return IsProgramSelected; } }

        // Constructors
		public MainFormPresenter(IDialogProvider dp, Control ctl)
		{
			// Only dp is checked. ctl may be null, and then status events are handled on whichever
			// thread raises them.
			if (null == dp)
				throw new ArgumentNullException();
			_dp = dp;
            _ctl = ctl;

			SelectProgram(null, false);

			// The handler is also called once directly, so instruments already in the list get
			// their StatusChanged subscription without waiting for a list change.
			Data.Instruments.ListChanged += new System.EventHandler(Data_Instruments_ListChanged);
			Data_Instruments_ListChanged(null, EventArgs.Empty);
		}

        // Methods
		public void PrepareToClose(out bool cancel)
		{
			// Closes every open file, then offers each remote-controlled instrument's programs for
			// saving. Cancel is allowed, so the form can stay open.
			CloseAllPrograms(true, out cancel);
		}

		protected override void OnSelectedProgramChanging(OptionalCancelEventArgs e)
		{
			bool cancel;
			// A dirty flash program is offered for saving before the selection moves away. Cancel
			// is copied into the event only when the event permits it.
			PrepareToChangeSelectedProgram(e.IsCancelAllowed, out cancel);
			if (e.IsCancelAllowed) e.Cancel = cancel;
			base.OnSelectedProgramChanging (e);
		}

		private void Data_Instruments_ListChanged(object sender, System.EventArgs e)
		{
			foreach (Instrument instr in Data.Instruments)
			{
				// The handler runs on every list change. Removing before adding keeps one
				// subscription per instrument instead of stacking duplicates.
				instr.StatusChanged -= new EventHandler(instrument_StatusChanged);
				instr.StatusChanged +=
					new EventHandler(instrument_StatusChanged);
			}
		}
		private void instrument_StatusChanged(object sender, System.EventArgs e)
		{
			// Marshals onto the UI thread of _ctl with a synchronous Invoke, then returns so the
			// body runs only on that thread.
			if (null != _ctl && _ctl.InvokeRequired)
			{
				_ctl.Invoke(new EventHandler(instrument_StatusChanged),
					new object[] {sender, e});
				return;
			}

			Instrument instr = sender as Instrument;
			// Once the selected instrument is no longer under remote control, it is deselected.
			if (null != instr && instr == SelectedInstrument &&
				!instr.IsRemoteControl)
				SelectInstrument(null, false);
		}

		public void PrepareToChangeSelectedProgram(bool allowCancel, out bool cancel)
		{
			cancel = false;
			// Only flash programs are prompted here. Other programs keep their edits when the
			// selection changes.
			if (IsFlashProgram)
				PrepareToCloseProgram(SelectedProgram, allowCancel, out cancel);
			cancel = allowCancel ? cancel : false;
		}
		public void PrepareToCloseProgram(Program program, bool allowCancel, out bool cancel)
		{
			cancel = false;
            if (null != program && program.IsDirty) {
                Instrument instr = program.Instrument;
                // The save prompt mentions the device only for hardware instruments that are not
                // under remote control.
                bool includeDevice = instr.IsHardwareBased && !instr.IsRemoteControl;
                DialogResult r;
                // When cancelling is not allowed, the question repeats until the user answers
                // something other than Cancel.
                do {
                    r = _dp.AskSave(includeDevice, program.FullName, allowCancel);
                } while (!allowCancel && DialogResult.Cancel == r);
                switch (r) {
                    case DialogResult.Yes: // Save
                        // A cancelled Save As inside SaveProgram becomes this method's cancel
                        // result.
                        SaveProgram(program, false, allowCancel, out cancel);
                        break;
                    case DialogResult.No: // Discard
                        program.RevertChanges();
                        break;
                    case DialogResult.Cancel:
                        if (allowCancel) cancel = true;
                        break;
                    default:
                        break;
                }
            }
            cancel = allowCancel ? cancel : false;
		}
		public void CloseAllPrograms(bool allowCancel, out bool cancel)
		{
			cancel = false;

			// Works on a snapshot, because CloseFile removes entries from App.Files, and changing
			// a collection while enumerating it would break the loop.
			ArrayList fileList = new ArrayList();
			foreach (IFile file in App.Files) fileList.Add(file);
			foreach (IFile file in fileList)
			{
				// Stops at the first cancelled file. Files closed before that stay closed.
				if (allowCancel && cancel) break;
				CloseFile(file.Program, allowCancel, out cancel);
			}

			if (!allowCancel || !cancel)
			{
				// Programs on remote-controlled instruments are only offered for saving here;
				// nothing is removed.
				foreach (Instrument instr in Data.Instruments)
				{
					if (allowCancel && cancel) break;
					if (instr.IsRemoteControl)
					{
						Program[] programs = instr.Programs;
						foreach (Program program in programs)
						{
							PrepareToCloseProgram(program, allowCancel, out cancel);
							if (allowCancel && cancel) break;
						}
					}
				}
			}

			cancel = allowCancel ? cancel : false;
		}
        public void SaveFile(bool forceSaveAs, bool allowCancel, out bool cancel)
        {
            if (!IsProgramSelected)
                throw new ApplicationException("Please select a file or program to save.");

            // A selected program that does not come from a file always goes through Save As into a
            // new file, whatever forceSaveAs says.
            if (!IsFileBased)
                SaveProgramAsFile(SelectedProgram, allowCancel, out cancel);
            else
                SaveFile(SelectedFile, forceSaveAs, allowCancel, out cancel);
        }
        public void CloseFile(bool allowCancel, out bool cancel)
        {
            // When nothing file-based is selected, the result is cancel = allowCancel: true if
            // cancelling is allowed, otherwise false.
            if (IsFileBased)
                CloseFile(SelectedProgram, allowCancel, out cancel);
            else
                cancel = allowCancel;
        }
		private void CloseFile(Program program, bool allowCancel, out bool cancel)
		{
			// Recorded before the prompt, so the selection is cleared only if the file being
			// closed held it.
			bool closingSelected = program == SelectedProgram;

			PrepareToCloseProgram(program, allowCancel, out cancel);
			if (!allowCancel || !cancel) {
				// The program's instrument is the file object itself, so removing it closes the
				// file.
				App.Files.Remove(program.Instrument as IFile);
				if (closingSelected) SelectInstrument(null, false);
			}

			cancel = allowCancel ? cancel : false;
		}

		public void OpenFile()
		{
			bool cancel;
			// A dirty flash program is dealt with first. Cancelling there aborts the open.
			PrepareToChangeSelectedProgram(true, out cancel);

			if (!cancel) {
				string filename = _dp.GetOpenFilename(null, out cancel);
				if (!cancel) {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(filename);
                    // The serializer builds the file from the XML root element. Filename is then
                    // set to the path the file was loaded from.
                    IFile file = Serializer.Instance.LoadXmlFile(doc.DocumentElement);
                    file.Filename = filename;
					App.Files.Add(file);
				}
			}
		}

        private void SaveProgram(Program program, bool forceSaveAs, bool allowCancel, out bool cancel)
        {
            // Three routes: file instruments save their file; programs on non-remote instruments
            // are copied into a new file; remote-controlled programs save in place.
            IFile f = program.Instrument as IFile;
            if (null != f)
                SaveFile(f, forceSaveAs, allowCancel, out cancel);
            else if (!program.Instrument.IsRemoteControl)
                SaveProgramAsFile(program, allowCancel, out cancel);
            else {
                program.Save();
                cancel = false;
            }
            cancel = allowCancel ? cancel : false;
        }
        private void SaveFile(IFile file, bool forceSaveAs, bool allowCancel, out bool cancel)
        {
            cancel = false;
            string filename = null;
            // An unnamed file is always forced through Save As.
            if (!file.IsNamedFile)
                forceSaveAs = true;
            else
                filename = file.Filename;
            if (forceSaveAs) {
                // Keeps asking while no filename comes back, unless the user cancelled and
                // cancelling is allowed. For example, with allowCancel false a cancelled dialog
                // returns null and is shown again.
                do {
                    filename = _dp.GetSaveAsFilename(filename, out cancel);
                } while (null == filename && (!allowCancel || !cancel));
                // When cancelling is not allowed, the loop guarantees a non-null filename, so
                // SaveAs always runs.
                if (!allowCancel || !cancel)
                    file.SaveAs(filename);
            } else {
                file.Save();
            }
        }
        private void SaveProgramAsFile(Program program, bool allowCancel, out bool cancel)
        {
            IFile file;
            // A fresh file instrument of the matching model receives a copy of the program; any
            // other model throws.
            switch (program.InstrumentType) {
                case InstrumentType.Model3500: file = new Model3500FileInstrument(); break;
                case InstrumentType.Model3600: file = new Model3600FileInstrument(); break;
                default: throw new ApplicationException("Unrecognized program type.");
            }
            file.Program.CopyFrom(program);
            // forceSaveAs is true, so the user always picks a name for the new file.
            SaveFile(file, true, allowCancel, out cancel);
            if (!allowCancel || !cancel) {
                App.Files.Add(file);
                // The front panel has the instrument: the changes now stand in the file alone.
                if (!program.Instrument.IsRemoteControl) program.RevertChanges();
                // The selection moves to the new file's program, so later edits go to the file.
                SelectProgram(file.Program, true);
            }
            cancel = allowCancel ? cancel : false;
        }

		public void RefreshData()
		{
			Data.Instruments.Refresh();
		}
		public void RunOnInstrument()
		{
            if (Data.Instruments.Count < 1)
                throw new ApplicationException("No instruments are available.");
            if (!IsProgramSelected)
                throw new ApplicationException("Please select a program to run.");

			bool cancel;
			PrepareToChangeSelectedProgram(true, out cancel);
			if (cancel) return;

            Instrument instr;
            // The provider returns the chosen instrument, or null, in which case nothing happens.
            _dp.SelectTargetInstrument(out instr);

            if (null != instr) {
                // Throws when the selected program already is the target's active program, since
                // the copy would be onto itself.
                if (instr.ActiveProgram == SelectedProgram)
                    throw new ApplicationException("The program is already running on this instrument.");

                // Copies the program into the instrument's active slot, then selects that slot so
                // further edits go to the instrument.
                instr.ActiveProgram.CopyFrom(SelectedProgram);
                SelectProgram(instr.ActiveProgram, true);
            }
		}
		public void DownloadToInstrument()
		{
            if (!IsProgramSelected)
                throw new ApplicationException("Please select a program to download.");

            Program program;
            string name;
            // The provider returns a target program slot and the name to store it under. A null
            // program means nothing is done.
            _dp.SelectTargetInstrumentProgram(out program, out name);

            if (null != program) {
                // The active program is rejected; the download needs a storage slot.
                if (program.IsActiveProgram)
                    throw new ApplicationException("Please select a memory slot to save the program.");

                // Copies, stores under the chosen name, then selects the stored program.
                program.CopyFrom(SelectedProgram);
                program.SaveAs(name);
                SelectProgram(program, true);
            }
		}
	}
}
