/*
 * Holds the dialog's choice of instrument, program and name on top of InstrProgState, and derives
 * which controls are usable and when the choice is complete. In run mode (limitToRunningProgram)
 * an instrument alone completes the choice. Otherwise a program must be selected, and a name may
 * be entered for flash programs. A name override is kept only when it differs from the selected
 * program's own name.
 */
using System;

namespace DRADEREX.Model3500.UI
{
	/// <summary>
	/// Summary description for SelectProgramDialogPresenter.
	/// </summary>
	public class SelectProgramDialogPresenter : InstrProgState
	{
        #region Fields

        bool _limitToRunningProgram;
        /// <summary>
        /// Null means no override, and the getter then falls back to the program's name.
        /// </summary>
        string _programName = null;

        #endregion

        #region Properties

        public bool IsProgramListEnabled { get {
            return !_limitToRunningProgram && IsInstrumentSelected; } }
        public bool IsProgramNameEnabled { get {
            return IsFlashProgram; } }
        public bool IsSelectionComplete { get {
            // For example, in run mode selecting any instrument enables OK. In save mode a program
            // is also needed.
            return _limitToRunningProgram
                ? IsInstrumentSelected : IsProgramSelected; } }
        public string ProgramName {
            get {
                // Without an override, a flash program shows its current name and anything else
                // shows an empty string.
                return null == _programName
                    ? (IsFlashProgram ? SelectedProgram.Name : string.Empty)
                    : _programName;
            }
            set {
                // Compared before trimming. Setting "  " while the field is null raises the event
                // although the field stays null.
                bool raise = value != _programName;
                if (raise) {
                    if (null == value)
                        _programName = null;
                    else {
                        // Blank text, or text equal to the flash program's own name, clears the
                        // override. The getter then shows the program's name again.
                        value = value.Trim();
                        if (value.Length < 1)
                            _programName = null;
                        else if (IsFlashProgram) {
                            if (value != SelectedProgram.Name)
                                _programName = value;
                            else
                                _programName = null;
                        } else
                            _programName = value;
                    }
                }
				if (raise) OnSelectedNameChanged(EventArgs.Empty);
            }
        }

        #endregion

        #region Events

        public event System.EventHandler SelectedNameChanged;
        #endregion

        public SelectProgramDialogPresenter(bool limitToRunningProgram)
		{
            _limitToRunningProgram = limitToRunningProgram;
		}

        protected override void OnSelectedProgramChanged(EventArgs e)
        {
            // With no override the shown name follows the program, so the name-changed event is
            // raised as well.
            if (null == _programName)
                OnSelectedNameChanged(EventArgs.Empty);
            base.OnSelectedProgramChanged (e);
        }

        protected virtual void OnSelectedNameChanged(EventArgs e)
        {
            if (null != SelectedNameChanged)
                SelectedNameChanged(this, e);
        }
    }
}
