/*
 * Declares an event-handler delegate that takes OptionalCancelEventArgs, plus the dialog contract
 * for save prompts, instrument and program selection, and file-name choice; implementations return
 * chosen values through out parameters.
 */
using System.Windows.Forms;

using DRADEREX.Model3500;
using DRADEREX.Model3500.UI;


namespace DRADEREX.Model3500.UI {
    public delegate void OptionalCancelEventHandler(object sender, OptionalCancelEventArgs e);


    public interface IDialogProvider {

        DialogResult AskSave(bool lostControl, string name, bool allowCancel);

        void SelectTargetInstrumentProgram(out Program program, out string name);

        void SelectTargetInstrument(out Instrument instr);

        string GetSaveAsFilename(string filename, out bool cancel);
        string GetOpenFilename(string filename, out bool cancel);
    }
}
