/*
 * Supplies the Model 3500 channel configuration, which differs from its base class only in its
 * channel reference options: "Bus" maps to true and "Ch" to false.
 */
namespace DRADEREX.Model3500
{
	/// <summary>
	/// Channel configuration specific to Model 3500 instruments.
	/// </summary>
	public class Model3500ChannelConfig : ChannelConfig
	{
		#region Fields

		private const string ChannelReferenceBus = "Bus";
		private const string ChannelReferenceChannel = "Ch";

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Passes every argument to the base constructor unchanged.
		/// </summary>
		public Model3500ChannelConfig(bool isCustom, HardwareConfigValue[] highPassValues, HardwareConfigValue[] lowPassValues, HardwareConfigValue[] gainValues, Model3500InstrumentConfig instrConfig) : base(isCustom, highPassValues, lowPassValues, gainValues, instrConfig)
		{
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Returns the available channel reference options (bus or channel).
		/// </summary>
		protected override System.Collections.IDictionary CreateChannelReferenceOptions()
		{
			System.Collections.Specialized.ListDictionary options = new System.Collections.Specialized.ListDictionary();
			// True is registered under the bus label and false under the channel label, which
			// fixes what a lookup of either returns.
			AddDefaultValue(options, true, ChannelReferenceBus);
			AddDefaultValue(options, false, ChannelReferenceChannel);
			return options;
		}

		#endregion Methods
	}
}
