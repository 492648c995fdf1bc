/*
 * Is the single program of a Model3500FileInstrument. It is neither active nor flash, takes its
 * name from the file's FileCore, and saves by writing the owning file.
 */
using System;

namespace DRADEREX.Model3500.UI
{
	public class Model3500FileProgram : Model3500Program
	{
		public override bool IsActiveProgram { get { return false; } }
		public override bool IsFlashProgram { get { return false; } }
        public override string Name { get { return ((Model3500FileInstrument)Instrument)._core.ProgramString(); } }

		public Model3500FileProgram(Model3500FileInstrument instr)
			: base(-1, instr) { }

        public override void EnsureData()
        {
            // Lazily creates default data: all zero bytes except index 33, which is 1.
            // _originalData gets an identical copy of these defaults.
            if (null == _data) {
                _data = new byte[_dataLength];
                _originalData = new byte[_dataLength];
                for (int i = 0; i < _data.Length; i++)
                    _data[i] = 0x00;
                _data[33] = 0x01;
                Array.Copy(_data, 0, _originalData, 0, _data.Length);
            }
        }
		/// <summary>
		/// Saving through the file instrument also clears this program's dirty flag.
		/// </summary>
		public override void Save() {
            ((Model3500FileInstrument)Instrument).Save(); }
		public override string ToString() { return Name; }
	}
}
