namespace DRADEREX.Model3500 {
	/// <summary>
	/// The instruments connected to this computer, shared by the whole program.
	/// </summary>
	public class Data {
		private static InstrumentCollection _instruments = new InstrumentCollection();

		public static InstrumentCollection Instruments {
			get {return _instruments;}
		}

		private Data() {
		}
	}
}
