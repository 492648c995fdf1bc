/*
 * Presents a Model 3600 program stored on disk as an instrument holding exactly one program, so
 * file programs can use the shared Instrument and Program paths. FileCore supplies the name and
 * filename and performs the writes. Hardware calls either do nothing or throw
 * NotSupportedException. The dirty state comes from the single program, and saving resets it after
 * FileCore has written.
 */
using System;

namespace DRADEREX.Model3500.UI
{
	public class Model3600FileInstrument : Model3600Instrument, IFile
	{
		#region FileInstrument Members

		/// <summary>
		/// Internal so that Model3600FileProgram can read its program name through it.
		/// </summary>
		internal FileCore _core;
			
		#endregion
		#region IFile Members

		public Instrument Instrument { get { return this; } }
		/// <summary>
		/// Always the program at index 0, created by the constructor's RefreshProgramList.
		/// </summary>
		public Program Program { get { return _programs[0]; } }		

		public bool IsDirty { get {
			return _programs[0].IsDirty; } }
		public bool IsNamedFile { get {
			return _core.IsNamedFile; } }

		#endregion
		#region Instrument Members

		/// <summary>
		/// Neither hardware nor remote. The save prompt therefore leaves out the device, and
		/// SaveProgram treats this as a file.
		/// </summary>
		public override bool IsHardwareBased { get { return false; } }
		public override bool IsRemoteControl { get { return false; } }
		public override bool IsTTLOn { get { return false; } }
        public override string Name { get { return _core.InstrumentString(); } }
        public override byte Protocol { get { return 0; } }

		#endregion
		#region IPersist Members

		public string Filename { get { return _core.Filename; }
			set { _core.Filename = value; } }

		#endregion

		public Model3600FileInstrument()
			: base(Model3600InstrumentConfig.StandardConfiguration)
		{
			_core = new FileCore(InstrumentType.Model3600);
			// Builds the one program while the array is still null. Repeat refreshes leave it and
			// its data unchanged.
			RefreshProgramList();
		}

        public override void EnsureControl() { }
        public override void RefreshName() { }
		public override void RefreshProgramList()
		{
			if (null == _programs)
			{
                _programs = new Program[] {
                    new Model3600FileProgram(this) };
			}
		}
		public override void RefreshStatus() { }
		public override string ToString() { return Name; }

        /// <summary>
        /// Returns null: the only program is made in RefreshProgramList.
        /// </summary>
        protected override Program CreateProgram(int index) { return null; }
        public override byte[] LoadFlashProgram(int slot) { throw new NotSupportedException(); }
        public override byte[] ReadActiveProgram() { throw new NotSupportedException(); }
        public override void ReadControlStatus(out bool remoteControl, out bool ttlOn) { throw new NotSupportedException(); }
        public override string[] ReadFlashNames() { throw new NotSupportedException(); }
        public override byte[] ReadFlashProgram(int slot) { throw new NotSupportedException(); }
        public override string ReadInstrumentName() { throw new NotSupportedException(); }
        public override void SaveActiveProgram(int slot, string name) { throw new NotSupportedException(); }
        /// <summary>
        /// Reports success with TTL off, where the other device operations throw.
        /// </summary>
        public override void TakeControl(out bool ttlOn) { ttlOn = false; }
        public override void WriteActiveProgram(byte[] buf) { throw new NotSupportedException(); }
        public override void WriteFlashProgram(int slot, byte[] buf, string name) { throw new NotSupportedException(); }

		#region IFile Members

		public void Save()
		{
			// IsDirty is reset only once FileCore has returned. A failed write leaves the program
			// dirty.
			_core.Save(Program);
			Program.IsDirty = false;
		}
		public void SaveAs(string filename)
		{
			_core.SaveAs(Program, filename);
			Program.IsDirty = false;
		}

		#endregion
	}
}
