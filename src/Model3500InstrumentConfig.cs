/*
 * Describes what a Model 3500 reports about itself. It holds lookup tables from the instrument's
 * stimulus and reference-bus strings to booleans, the gain values it offers, and sixteen
 * per-channel filter and gain settings parsed from a hardware configuration block.
 * InitializeGlobalConfig and InitializeCustomChannelConfig override InstrumentConfig hooks. The
 * dictionaries built in the first back the option properties and the two Parse methods. The
 * channel parser hands each parsed block to CreateChannelConfig, which wraps it in a
 * Model3500ChannelConfig holding a reference to this object.
 */
using System.Collections.Specialized;

namespace DRADEREX.Model3500
{
    public class Model3500InstrumentConfig : InstrumentConfig
    {
        #region Constants

        // As reported by the instrument
        private const string StimJoinYes = "Stim 1";
        private const string StimJoinNo = "Stim 2";
        private const string ReferenceBusGround = "gnd";
        private const string ReferenceBusExternal = "bnc";

        #endregion

        #region Member Variables

        /// <summary>
        /// Both tables are null until InitializeGlobalConfig runs, and the option properties return
        /// them as they are.
        /// </summary>
        private ListDictionary bus;
        private ListDictionary stim;

        #endregion

        #region Constructors

        public Model3500InstrumentConfig()
        { }

        /// <summary>
        /// Initializes a new instance of Model3500InstrumentConfig class from a
        /// data block read directly from the instrument.
        /// </summary>
        /// <param name="protocol">Protocol revision.</param>
        /// <param name="data">Data buffer obtained from the instrument.</param>
        public Model3500InstrumentConfig(byte protocol, byte[] data)
            : base(protocol, data)
        { }

        #endregion

        #region Properties

        /// <summary>
        /// Returns a standard configuration for the instrument.
        /// </summary>
        public static Model3500InstrumentConfig StandardConfiguration
        {
            // Creates a fresh instance on every read through the parameterless constructor, so
            // changes to one result never show up in another.
            get
            {
                return new Model3500InstrumentConfig();
            }
        }

        public System.Collections.IDictionary ReferenceBusOptions
        {
            get
            {
                return bus;
            }
        }

        public System.Collections.IDictionary StimJoinOptions
        {
            get
            {
                return stim;
            }
        }

        #endregion

        #region InstrumentConfig Overrides

        protected override void InitializeGlobalConfig()
        {
            // Here false maps to "Stim 2" and true to "Stim 1"; Model3500Program.StimJoined is
            // true when bit 0x80 of the global byte is set.
            stim = new ListDictionary();
            AddDefaultValue(stim, false, StimJoinNo);
            AddDefaultValue(stim, true, StimJoinYes);

            bus = new ListDictionary();
            // true pairs with "bnc", matching ReferenceBusIsBNC in Model3500Program, which is true
            // when bit 0x40 is clear.
            AddDefaultValue(bus, true, ReferenceBusExternal);
            AddDefaultValue(bus, false, ReferenceBusGround);
            // Alternate entries register extra strings per value: "gnd" again for false and "ref"
            // for true.
            AddAlternateValue(bus, false, ReferenceBusGround);
            AddAlternateValue(bus, true, "ref");

            base.InitializeGlobalConfig();
        }

        protected override void InitializeCustomChannelConfig(byte protocol, byte[] data)
        {
            ChannelConfig[] chans = new ChannelConfig[16];

            for (int idx = 0; idx < chans.Length; idx++)
            {
                // Each channel occupies a 59-byte record starting at offset 51: channel 0 starts
                // at 51, channel 1 at 110 and channel 15 at 936.
                int offset = 51 + idx * 59;

                // The record's first byte must equal the channel index; a mismatch goes to
                // ThrowFormatError.
                if (data[offset] != idx)
                    ThrowFormatError();

                // Blocks sit at fixed offsets inside the record: 8 high-pass values at +1, 8
                // low-pass at +17 and 13 gain values at +33; for channel 1 that is bytes 111, 127
                // and 143.
                HardwareConfigValue[] highPassValues = ParseSettingBlock(data, offset + 1, 8);
                HardwareConfigValue[] lowPassValues = ParseSettingBlock(data, offset + 17, 8);
                HardwareConfigValue[] gainValues = ParseSettingBlock(data, offset + 33, 13);
                chans[idx] = CreateChannelConfig(true, highPassValues, lowPassValues, gainValues);
            }

            // _channels is replaced only after all 16 records pass the check, so a format error
            // partway through leaves it unchanged.
            _channels = new ChannelConfigCollection(chans);
        }
        #endregion

        #region Virtual Methods

        protected override ChannelConfig CreateChannelConfig(bool isCustom, HardwareConfigValue[] highPassValues, HardwareConfigValue[] lowPassValues, HardwareConfigValue[] gainValues)
        {
            return new Model3500ChannelConfig(isCustom, highPassValues, lowPassValues, gainValues, this);
        }

        /// <summary>
        /// Lists 13 gain values in a fixed order; MaxGainSetting of 12 in Model3500Program is the
        /// last index of this list.
        /// </summary>
        protected override HardwareConfigValue[] CreateGainConfigValues()
        {
            System.Collections.ArrayList gains = new System.Collections.ArrayList();
            gains.Add(new HardwareConfigValue(2, 0));
            gains.Add(new HardwareConfigValue(4, 0));
            gains.Add(new HardwareConfigValue(1, 1));
            gains.Add(new HardwareConfigValue(2, 1));
            gains.Add(new HardwareConfigValue(5, 1));
            gains.Add(new HardwareConfigValue(1, 2));
            gains.Add(new HardwareConfigValue(2, 2));
            gains.Add(new HardwareConfigValue(5, 2));
            gains.Add(new HardwareConfigValue(1, 3));
            gains.Add(new HardwareConfigValue(2, 3));
            gains.Add(new HardwareConfigValue(5, 3));
            gains.Add(new HardwareConfigValue(1, 4));
            gains.Add(new HardwareConfigValue(2, 4));
            return (HardwareConfigValue[])gains.ToArray(typeof(HardwareConfigValue));
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the boolean that ParseBool resolves for the string from the bus table built in
        /// InitializeGlobalConfig.
        /// </summary>
        public bool ParseReferenceBus(string str)
        {
            return ParseBool(bus, str);
        }
        /// <summary>
        /// Uses the stim table, where "Stim 1" is paired with true.
        /// </summary>
        public bool ParseStimJoined(string str)
        {
            return ParseBool(stim, str);
        }

        #endregion
    }
}
