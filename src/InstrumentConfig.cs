using System;

namespace DRADEREX.Model3500
{
	/// <summary>
	/// Represents the instrument's hardware-based configuration information.
	/// Abstraction to be sub-classed by Model 3500 and Model 3600 config classes.
	/// </summary>
	public abstract class InstrumentConfig
	{
		#region Fields

		private const string ModeOff = "Off";
		private const string ModeRecord = "Rec";
		private const string ModeStimulate = "Stim";

		private const string NotchOn = "On";
		private const string NotchOff = "Off";

		private const string CalSignalOn = "On";
		private const string CalSignalOff = "Off";

		private readonly int DefaultHeadstageGain = 10;

		private int _headstageGain = 10;

		protected ChannelConfigCollection _channels;

		private System.Collections.Specialized.ListDictionary calGain;
		private System.Collections.Specialized.ListDictionary calOnOff;
		private System.Collections.Hashtable monitors;

		private event EventHandler gainMultiChanged;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Initializes default configuration.
		/// </summary>
		protected InstrumentConfig()
		{
			InitializeGlobalConfig();
			InitializeStandardChannelConfig();
		}

		/// <summary>
		/// Initializes configuration from the specified data.
		/// </summary>
		/// <param name="protocol">Byte representing a communication protocol.</param>
		/// <param name="data">Setup data.</param>
		protected InstrumentConfig(byte protocol, byte[] data)
		{
			InitializeGlobalConfig();

			if(data == null)
				throw new ArgumentNullException();

			if(data.Length < 3)
				throw new ArgumentOutOfRangeException();

			if(1 != data[1])
				throw new ApplicationException("Unrecognized Hardware Config Block Layout Revision code.");

			if(data[2] == 0)
			{
				// Data as a whole is invalid. Revert to default values.
				InitializeStandardChannelConfig();
			}
			else
			{
				InitializeCustomChannelConfig(protocol, data);
			}
		}

		#endregion Constructors

		#region Static methods

		/// <summary>
		/// Creates a new instance from the specified block of config data.
		/// Protocol determines type of instance. Invalid or non-supported
		/// protocols result in an exception.
		/// </summary>
		/// <param name="protocol">Communications protocol.</param>
		/// <param name="data">Data.</param>
		/// <returns>New instance</returns>
		public static InstrumentConfig CreateNew(byte protocol, byte[] data)
		{
			switch(protocol)
			{
				case P5Instrument.P5Protocol:
				case P6Instrument.P6Protocol:
					return new Model3500InstrumentConfig(protocol, data);

				case P7Instrument.P7Protocol:

					return new Model3600InstrumentConfig(protocol, data);

				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Returns a new general-purpose configuration given the specified instrument type.
		/// </summary>
		public static InstrumentConfig CreateNew(InstrumentType type)
		{
			switch(type)
			{
				case InstrumentType.Model3500:
					return Model3500InstrumentConfig.StandardConfiguration;

				case InstrumentType.Model3600:
					return Model3600InstrumentConfig.StandardConfiguration;

				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Parses an array of filter layers encoded in protocol byte format and returns
		/// the corresponding array of options. This method is appropriate for parsing
		/// all filter layers in the HWConfigBlock.
		/// </summary>
		/// <param name="buf">Byte array containing config data.</param>
		/// <param name="offset">Index in array from which to start parsing.</param>
		/// <param name="numValues">Number of settings to be parsed.</param>
		/// <returns>Array of HardwareConfigValue structures corresponding to the provided data.</returns>
		protected static HardwareConfigValue[] ParseSettingBlock(byte[] buf, int offset, int numValues)
		{
			if(buf == null)
				throw new ArgumentNullException();

			if(offset < 0 || numValues < 0)
				throw new ArgumentOutOfRangeException();

			if(buf.Length < (offset + (2 * numValues)))
				throw new ArgumentOutOfRangeException();

			System.Collections.ArrayList valList = new System.Collections.ArrayList();

			int i = offset;
			while(valList.Count < numValues)
			{
				byte first = buf[i];
				byte second = buf[i + 1];

				HardwareConfigValue val = ParseSetting(first, second);
				valList.Add(val);

				i += 2;
			}

			return (HardwareConfigValue[])(valList.ToArray(typeof(HardwareConfigValue)));
		}

		/// <summary>
		/// Parses a single filter layer into a single option.
		/// </summary>
		/// <param name="a">First byte.</param>
		/// <param name="b">Second byte.</param>
		/// <returns>A HardwareConfigValue structure corresponding to the provided data.</returns>
		protected static HardwareConfigValue ParseSetting(byte a, byte b)
		{
			if(0x80 == (a & 0x80))
				ThrowFormatError();

			int frequency = Convert.ToInt32(a);
			if(frequency > 99)
				ThrowFormatError();

			if(0x80 == (b & 0x80))
				ThrowFormatError();

			bool isNegative = 	(0x40 == (b & 0x40));

			int amplitude =	b & 0x3F;
			if(isNegative)
				amplitude = -1 * amplitude;

			return new HardwareConfigValue((ushort)frequency, (short)amplitude);
		}

		/// <summary>
		/// Utility method called when a hardware config block could not be interpreted.
		/// </summary>
		protected static void ThrowFormatError()
		{
			throw new System.ApplicationException("Hardware Configuration Block format invalid.");
		}

		#endregion Static methods

		#region Events

		/// <summary>
		/// Notification of changes to the overall amplifier gain
		/// resulting from changes to the headstage gain setting.
		/// </summary>
		public event EventHandler GainMultiplierChanged
		{
			add { this.gainMultiChanged += value; }
			remove { this.gainMultiChanged -= value; }
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the channel configuration collection containing
		/// 16 unique channel config objects. Every configuration
		/// will either be customized or based on the standard config,
		/// depending on how this instance was initialized.
		/// </summary>
		public ChannelConfigCollection Channels
		{
			get { return _channels; }
		}

		/// <summary>
		/// Returns a collection of available gain settings for calibration signal.
		/// Each entry is a string, integer pair as follows:
		///		option string -> option integer value
		///		option integer value -> option string
		///		option string (lower case) -> option integer value
		/// </summary>
		public System.Collections.IDictionary CalibrationGainOptions
		{
			get { return this.calGain; }
		}

		/// <summary>
		/// Returns a collection of supported settings for calibration signal on/off.
		/// Each entry is a string, boolean pair as follows:
		///		option string -> option bool value
		///		option bool value -> option string
		///		option string (lower case) -> option bool value
		/// </summary>
		public System.Collections.IDictionary CalibrationOnOffOptions
		{
			get { return this.calOnOff; }
		}

		/// <summary>
		/// Returns a collection of available monitor destination settings.
		/// Each entry is a string, integer pair as follows:
		///		option string -> option integer value
		///		option integer value -> option string
		///		option string (lower case) -> option integer value
		/// </summary>
		public System.Collections.IDictionary MonitorOptions
		{
			get { return this.monitors; }
		}

		/// <summary>
		/// Returns the dimensionless overall amplifier gain multiplier based on the current
		/// heastage gain setting.
		/// </summary>
		public double GainMultiplier
		{
			get { return (((double)this._headstageGain) / ((double)DefaultHeadstageGain)); }
		}

		/// <summary>
		/// Gets or sets the headstage gain setting.
		/// </summary>
		public int HeadstageGain
		{
			get { return _headstageGain; }
			
			set
			{
				if(value != _headstageGain)
				{
					_headstageGain = value;
					OnGainMultiplierChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets a boolean value indicating whether this instance was created based
		/// on customized hardware configuration or on the standard hardware config.
		/// <br/>
		/// This property will always return false for instances that do not support
		/// customized configuration.
		/// </summary>
		public bool IsCustomized
		{
			get { return _channels.IsCustomized; }
		}

		#endregion Properties

		#region Abstract methods

		/// <summary>
		/// Initializes channel configuration based on custom-made hardware configuration.
		/// </summary>
		/// <param name="protocol">Communications protocol.</param>
		/// <param name="data">Hardware configuration data.</param>
		protected abstract void InitializeCustomChannelConfig(byte protocol, byte[] data);

		/// <summary>
		/// Allows sub-class to create an appropriate channel configuration instance.
		/// </summary>
		/// <param name="isCustom">Sub-class supplies value for this parameter.</param>
		/// <param name="highPassValues">All available high pass setting options.</param>
		/// <param name="lowPassValues">All available low pass setting options</param>
		/// <param name="gainValues">All available gain setting options.</param>
		/// <returns></returns>
		protected abstract ChannelConfig CreateChannelConfig(bool isCustom, HardwareConfigValue[] highPassValues, HardwareConfigValue[] lowPassValues, HardwareConfigValue[] gainValues);

		/// <summary>
		/// Returns an array of all available gain options.
		/// </summary>
		protected abstract HardwareConfigValue[] CreateGainConfigValues();

		#endregion

		#region Methods

		/// <summary>
		/// Initializes all parts of the configuration that are not channel specific.
		/// </summary>
		protected virtual void InitializeGlobalConfig()
		{
			// Populate calibration gain mapping.
			this.calGain = new System.Collections.Specialized.ListDictionary();
			AddDefaultValue(calGain, 0, "1 mV p-p");
			AddDefaultValue(calGain, 1, "10 mV p-p");
			AddDefaultValue(calGain, 2, "100 mV p-p");
			AddDefaultValue(calGain, 3, "1000 mV p-p");

			// Populate calibration on/off mapping.
			this.calOnOff = new System.Collections.Specialized.ListDictionary();
			AddDefaultValue(calOnOff, false, CalSignalOff);
			AddDefaultValue(calOnOff, true, CalSignalOn);

			// Populate monitor routing mapping.
			this.monitors = new System.Collections.Hashtable();
			for(int i=0; i < 16; ++i)
			{
				int channelNumber = i + 1;
				AddDefaultValue(monitors, i, "Channel " + channelNumber.ToString());
			}
		}

		/// <summary>
		/// Initializes channel configuration based on the standard hardware configuration.
		/// </summary>
		protected virtual void InitializeStandardChannelConfig()
		{
			HardwareConfigValue[] highPassValues = CreateHighPassConfigValues();
			HardwareConfigValue[] lowPassValues = CreateLowPassConfigValues();
			HardwareConfigValue[] gainValues = CreateGainConfigValues();

			ChannelConfig[] configs = new ChannelConfig[16];
			for(int i=0; i < configs.Length; ++i)
			{
				configs[i] = CreateChannelConfig(false, highPassValues, lowPassValues, gainValues);
			}

			this._channels = new ChannelConfigCollection(configs);
		}

		/// <summary>
		/// Parses calibration signal on/off settings. Matching is not case-sensitive.
		/// If the provided string begins with any number character, the method
		/// uses Boolean.Parse() to convert the string.
		/// </summary>
		/// <param name="str">String representation of an option.</param>
		/// <returns>Integer value of the specified gain</returns>
		public bool ParseCalSignal(string str)
		{
			return ParseBool(calOnOff, str);
		}

		/// <summary>
		/// Parses calibration signal gain settings. Matching is not case-sensitive.
		/// If the provided string begins with any number character, the method
		/// assumes the string is compatible with Int32.Parse().
		/// </summary>
		/// <param name="str">String representation of an option.</param>
		/// <returns>Integer value of the specified gain</returns>
		public int ParseCalGain(string str)
		{
			return ParseInt(calGain, str);
		}

		/// <summary>
		/// Parses monitor routing settings. Matching is not case-sensitive.
		/// If the provided string begins with any number character, the method
		/// assumes the string is compatible with Int32.Parse().
		/// </summary>
		/// <param name="str">String representation of an option.</param>
		/// <returns>Integer value of the specified gain</returns>
		public int ParseMonitor(string str)
		{
			str = str.Trim().ToLower();
			if(str.Length > 0)
			{
				if(monitors.Contains(str))
					return (int)monitors[str];

				int setting = 0;
				try
				{
					setting = int.Parse(str);
				}
				catch(Exception ex)
				{
					throw new System.ApplicationException("Unable to parse Monitor setting.", ex);
				}

				if(setting < 0 || setting > 15)
					throw new System.ApplicationException("Invalid Monitor setting.");

				return setting;
			}
			else
			{
				throw new System.ApplicationException("Invalid setting.");
			}
		}

		/// <summary>
		/// Adds the setting specified to the provided dictionary. Adds the string, value
		/// pair as a lower-case version of the string and as a mixed-case version ("Text"),
		/// and also adds a value-as-key, string-as-value pair. This is useful in situations
		/// where non-case-sensitive matching is valuable.
		/// </summary>
		/// <param name="dict">Dictionary of option strings to option values and vice-versa.</param>
		/// <param name="val">Value for setting.</param>
		/// <param name="text">Mixed-case string for setting.</param>
		protected void AddDefaultValue(System.Collections.IDictionary dict, bool val, string text)
		{
			dict[val] = text;
			dict[text] = val;
			dict[text.ToLower()] = val;
		}

		/// <summary>
		/// Adds the setting specified to the provided dictionary. Adds the string, value
		/// pair as a lower-case version of the string and as a mixed-case version ("Text"),
		/// and also adds a value-as-key, string-as-value pair. This is useful in situations
		/// where non-case-sensitive matching is valuable.
		/// </summary>
		/// <param name="dict">Dictionary of option strings to option values and vice-versa.</param>
		/// <param name="val">Value for setting.</param>
		/// <param name="text">Mixed-case string for setting.</param>
		protected void AddDefaultValue(System.Collections.IDictionary dict, int val, string text)
		{
			dict[val] = text;
			dict[text] = val;
			dict[text.ToLower()] = val;
		}

		/// <summary>
		/// Adds the setting specified to the provided dictionary. Adds the string, value
		/// pair as a lower-case version of the string and as a mixed-case version ("Text"),
		/// but does not add a value-as-key, string-as-value pair.
		/// <br/>
		/// This is useful in situations where non-case-sensitive matching is valuable
		/// in addition to a simpler standard option name.
		/// </summary>
		/// <param name="dict">Dictionary of option strings to option values.</param>
		/// <param name="val">Value for setting.</param>
		/// <param name="text">Mixed-case string for setting.</param>
		protected void AddAlternateValue(System.Collections.IDictionary dict, bool val, string text)
		{
			dict[text] = val;
			dict[text.ToLower()] = val;
		}

		/// <summary>
		/// Returns an array of all available high pass filter options.
		/// </summary>
		protected virtual HardwareConfigValue[] CreateHighPassConfigValues()
		{
			System.Collections.ArrayList list = new System.Collections.ArrayList();
			list.Add(new HardwareConfigValue(3, -1));
			list.Add(new HardwareConfigValue(1, 0));
			list.Add(new HardwareConfigValue(3, 0));
			list.Add(new HardwareConfigValue(1, 1));
			list.Add(new HardwareConfigValue(3, 1));
			list.Add(new HardwareConfigValue(1, 2));
			list.Add(new HardwareConfigValue(3, 2));
			list.Add(new HardwareConfigValue(5, 2));

			return (HardwareConfigValue[])(list.ToArray(typeof(HardwareConfigValue)));
		}

		/// <summary>
		/// Returns an array of all available low pass filter options.
		/// </summary>
		protected virtual HardwareConfigValue[] CreateLowPassConfigValues()
		{
			System.Collections.ArrayList list = new System.Collections.ArrayList();
			// 1st layer
			list.Add(new HardwareConfigValue(1, 2));
			list.Add(new HardwareConfigValue(3, 2));
			list.Add(new HardwareConfigValue(5, 2));
			// 2nd layer
			list.Add(new HardwareConfigValue(1, 3));
			list.Add(new HardwareConfigValue(3, 3));
			list.Add(new HardwareConfigValue(5, 3));
			// 3rd layer
			list.Add(new HardwareConfigValue(1, 4));
			list.Add(new HardwareConfigValue(2, 4));

			return (HardwareConfigValue[])(list.ToArray(typeof(HardwareConfigValue)));
		}

		/// <summary>
		/// Attempts to to find and translate the given option string into an integer value.
		/// Matching is not case-sensitive. If the provided string begins with any number character, the method
		/// assumes the string is compatible with Int32.Parse().
		/// </summary>
		/// <param name="dict">Dictionary of option strings to option values.</param>
		/// <param name="str">String representation of an option.</param>
		/// <returns>Integer value of the specifed option.</returns>
		protected int ParseInt(System.Collections.IDictionary dict, string str)
		{
			str = str.Trim().ToLower();
			if(str.Length > 0)
			{
				if(dict.Contains(str))
				{
					try
					{
						return (int)dict[str];
					}
					catch {;}
				}

				try
				{
					return int.Parse(str);
				}
				catch
				{
					throw new System.ApplicationException("Option not found.");
				}	
			}
			else
			{
				throw new System.ApplicationException("Invalid setting.");
			}
		}

		/// <summary>
		/// Attempts to to find and translate the given option string into its respective value.
		/// Matching is not case-sensitive. If the provided string begins with any number character, the method
		/// uses Boolean.Parse() to convert the string.
		/// </summary>
		/// <param name="dict">Dictionary of option strings to option values.</param>
		/// <param name="str">String representation of an option.</param>
		/// <returns>Boolean value of the specifed option.</returns>
		protected bool ParseBool(System.Collections.IDictionary dict, string str)
		{
			str = str.Trim().ToLower();
			if(str.Length > 0)
			{
				if(dict.Contains(str))
				{
					try
					{
						return (bool)dict[str];
					}
					catch {;}
				}

				try
				{
					return bool.Parse(str);
				}
				catch
				{
					throw new System.ApplicationException("Option not found.");
				}	
			}
			else
			{
				throw new System.ApplicationException("Invalid setting.");
			}
		}

		/// <summary>
		/// Event delegate for the GainMultiplierChanged event. Sub-classes not implementing IInstrument
		/// can override this to implement their own notification policy.
		/// </summary>
		/// <param name="e">Event data.</param>
		protected virtual void OnGainMultiplierChanged(EventArgs e)
		{
			if(gainMultiChanged != null)
			{
				gainMultiChanged(this, e);
			}
		}

		#endregion
	}
}
