/*
 * Turns a channel's hardware filter and gain values into read-only lists of display strings. It
 * keeps two-way lookup tables between option values and their text for mode, notch and channel
 * reference. The gain list is rebuilt whenever the instrument configuration raises
 * GainMultiplierChanged, so its strings follow the current multiplier. The parse methods map user
 * text back to values through the lookup tables and fall back to the framework's parsers.
 */
namespace DRADEREX.Model3500 {
	using System;
	using System.Collections;
	using System.Collections.Specialized;

	public abstract class ChannelConfig {
		private const string ModeOff = "Off";
		private const string ModeRecord = "Rec";
		private const string ModeStimulate = "Stim";

		private const string NotchOn = "On";
		private const string NotchOff = "Off";		

		private const string FilterSettingLabel = "Hz";
		private const string GainSettingLabel = "";
		
		private HardwareConfigValue[] highPassValues;
		private HardwareConfigValue[] lowPassValues;
		private HardwareConfigValue[] gainValues;
		
		private ArrayList highPass;
		private ArrayList lowPass;
		private ArrayList gain;
		private ListDictionary mode;
		private ListDictionary notch;
		/// <summary>
		/// Filled by the subclass through CreateChannelReferenceOptions; ParseChannelReference
		/// reads it through ParseBool, so its text keys should map to bool values.
		/// </summary>
		private IDictionary chanRef;

		private InstrumentConfig instrConfig;
		private bool custom;

		protected abstract IDictionary CreateChannelReferenceOptions();

		protected InstrumentConfig InstrumentConfig {
			get {return instrConfig;}
		}

		public ArrayList HighPassOptions {
			get {return highPass;}
		}

		public ArrayList LowPassOptions {
			get {return lowPass;}
		}

		public ArrayList GainOptions {
			get {return gain;}
		}

		public IDictionary ModeOptions {
			get {return mode;}
		}

		public IDictionary NotchOptions {
			get {return notch;}
		}

		public IDictionary ChannelReferenceOptions {
			get {return chanRef;}
		}
	
		public bool IsCustomized {
			get {return custom;}
		}

		/// <summary>
		/// Any null array or a null config throws ArgumentNullException, and any empty value array
		/// throws ArgumentOutOfRangeException. instrConfig is stored before BuildAllSettings
		/// because the gain list reads its GainMultiplier. CreateChannelReferenceOptions runs from
		/// this base constructor, before the subclass constructor body, so it cannot rely on fields
		/// that body sets.
		/// </summary>
		internal ChannelConfig(bool isCustom,HardwareConfigValue[] highPassValues,HardwareConfigValue[] lowPassValues,HardwareConfigValue[] gainValues,InstrumentConfig instrConfig) {
			if(highPassValues == null || lowPassValues == null || gainValues == null ||
			instrConfig == null) {
				throw new ArgumentNullException();
			}

			if(highPassValues.Length < 1 || lowPassValues.Length < 1 || gainValues.Length < 1) {
				throw new ArgumentOutOfRangeException();
			}

			custom = isCustom;
			this.instrConfig = instrConfig;
			this.instrConfig.GainMultiplierChanged += new EventHandler(InstrumentConfig_GainMultiplierChanged);

			this.highPassValues = highPassValues;
			this.lowPassValues = lowPassValues;
			this.gainValues = gainValues;
			BuildAllSettings();

			mode = new ListDictionary();
			AddDefaultValue(mode,0,ModeOff);
			AddDefaultValue(mode,1,ModeRecord);
			AddDefaultValue(mode,2,ModeStimulate);

			notch = new ListDictionary();
			AddDefaultValue(notch,false,NotchOff);
			AddDefaultValue(notch,true,NotchOn);

			chanRef = CreateChannelReferenceOptions();
		}

		public bool ParseNotch(string str) {
			return ParseBool(notch,str);
		}

		public bool ParseChannelReference(string str) {
			return ParseBool(chanRef,str);
		}

		protected void BuildAllSettings() {
			// Each list wraps a new ArrayList, so callers holding an earlier list keep its old
			// strings after a rebuild.
			highPass = ArrayList.ReadOnly(BuildSettings(highPassValues,1.0,FilterSettingLabel));
			lowPass = ArrayList.ReadOnly(BuildSettings(lowPassValues,1.0,FilterSettingLabel));
			gain = ArrayList.ReadOnly(BuildSettings(gainValues,instrConfig.GainMultiplier,GainSettingLabel));
		}

		protected ArrayList BuildSettings(HardwareConfigValue[] values,double multiplier,string label) {
			ArrayList al = new ArrayList();
			for(int i=0;i<values.Length;i++) {
				al.Add(values[i].ToString(label,multiplier));
			}

			return al;
		}

		/// <summary>
		/// Registers value to text, and both the text and its lowercase form to value. For example,
		/// 1 maps to Rec, and Rec and rec both map to 1. The parse methods lowercase their input,
		/// so they find the lowercase key.
		/// </summary>
		protected void AddDefaultValue(IDictionary dict,bool val,string text) {
			dict[val] = text;
			dict[text] = val;
			dict[text.ToLower()] = val;
		}

		protected void AddDefaultValue(IDictionary dict,int val,string text) {
			dict[val] = text;
			dict[text] = val;
			dict[text.ToLower()] = val;
		}

		protected void AddAlternateValue(IDictionary dict,bool val,string text) {
			dict[text] = val;
			dict[text.ToLower()] = val;
		}

		protected int ParseInt(IDictionary dict,string str) {
			str = str.Trim().ToLower();
			if(str.Length > 0) {
				if(dict.Contains(str)) {
					try {
						return (int)dict[str];
					}catch {
						//do nothing
					}
				}

				try {
					return int.Parse(str);
				}catch {
					throw new ApplicationException("Option not found.");
				}
			}else {
				throw new ApplicationException("Invalid setting.");
			}
		}

		/// <summary>
		/// Trims and lowercases str, then returns the table's value if it is a bool; otherwise
		/// bool.Parse decides. So On gives true through the notch table, and false gives false
		/// directly. Blank input throws Invalid setting, unparsable text throws Option not found,
		/// and a null str fails on Trim.
		/// </summary>
		protected bool ParseBool(IDictionary dict,string str) {
			str = str.Trim().ToLower();
			if(str.Length > 0) {
				if(dict.Contains(str)) {
					try {
						return (bool)dict[str];
					}catch {
						//do nothing
					}
				}

				try {
					return bool.Parse(str);
				}catch {
					throw new ApplicationException("Option not found.");
				}
			}else {
				throw new ApplicationException("Invalid setting.");
			}
		}

		private void InstrumentConfig_GainMultiplierChanged(object sender,EventArgs e) {
			gain = ArrayList.ReadOnly(BuildSettings(gainValues,instrConfig.GainMultiplier,GainSettingLabel));
		}
	}
}
