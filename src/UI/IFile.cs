/*
 * Contract for a settings file that holds an instrument and a program, with dirty state, a name
 * and saving.
 */
using DRADEREX.Model3500;


namespace DRADEREX.Model3500.UI {
    public interface IFile {

        Instrument Instrument { get; }
        Program Program { get; }

        bool IsDirty { get; }
        bool IsNamedFile { get; }

        string Filename { get; set; }
        string Name { get; }

        void Save();
        void SaveAs(string filename);
    }
}
