namespace DRADEREX.Model3500
{
	/// <summary>
	/// Abstraction of functionality common to all Model 3500 instrument implementations.
	/// </summary>
	public abstract class Model3500Instrument : Instrument
	{
		public override InstrumentType InstrumentType
		{
			get { return DRADEREX.Model3500.InstrumentType.Model3500; }
		}	

		public Model3500Instrument(Model3500InstrumentConfig config) : base(DRADEREX.Model3500.InstrumentType.Model3500, config)
		{
		}
		
		public Model3500Instrument(uint handle, string sn, string desc, Model3500InstrumentConfig config) : base(handle, sn, desc, config)
		{
		}
	}

	/// <summary>
	/// Abstraction of functionality common to all Model 3500 hardware-based instrument implementations.
	/// </summary>
	public abstract class Model3500HardwareInstrument : Model3500Instrument
	{
		#region Properties
		
		/// <summary>
		/// Overridden, always returns true since class abstracts Model 3500 hardware-based instrument implementations.
		/// </summary>
		public override bool IsHardwareBased
		{
			get { return true; }
		}
		
		#endregion Properties

		#region Constructors

		public Model3500HardwareInstrument(uint handle, string sn, string desc, Model3500InstrumentConfig config) : base(handle, sn, desc, config)
		{
		}

		#endregion

		#region Methods

		/// <summary>
		/// Overridden to return a <see cref="Model3500HardwareProgram" /> instead of a generic <see cref="Program" />.
		/// </summary>
		/// <param name="index">Zero-based index of the program within the array.</param>
		/// <returns>Program at the specified index.</returns>
		protected override Program CreateProgram(int index)
		{
			return new Model3500HardwareProgram(index, this);
		}

		#endregion
	}
}
