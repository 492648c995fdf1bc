/*
 * Describes what a Model 3600 reports: a stimulus-source table, a reference table naming sixteen
 * channels plus a REF entry, an 11-value gain list, and sixteen per-channel settings parsed from a
 * hardware configuration block. The two Initialize overrides of InstrumentConfig hooks fill these.
 * Each parsed channel becomes a Model3600ChannelConfig linked back to this object. The channel
 * record layout matches the Model 3500's, but the gain block is shorter.
 */
using System.Collections;
using System.Collections.Specialized;

namespace DRADEREX.Model3500
{
    public class Model3600InstrumentConfig : InstrumentConfig
    {
        #region Constants

        // As reported by the instrument
        private const string StimSource1 = "Stim 1";
        private const string StimSource2 = "Stim 2";
        private const string ReferenceBusRef = "REF";

        #endregion

        #region Member Variables

        /// <summary>
        /// Keys are int positions 0 to 16 rather than booleans, matching the 0 to 0x10 range that
        /// Model3600Program.ReferenceChannel accepts.
        /// </summary>
        private Hashtable refBus;
        private ListDictionary stim;

        #endregion

        #region Constructors

        public Model3600InstrumentConfig()
        { }

        /// <summary>
        /// Initializes a new instance of Model3600InstrumentConfig class from a
        /// data block read directly from the instrument.
        /// </summary>
        /// <param name="protocol">Protocol revision.</param>
        /// <param name="data">Data buffer obtained from the instrument.</param>
        public Model3600InstrumentConfig(byte protocol, byte[] data)
            : base(protocol, data)
        { }

        #endregion

        #region Properties

        /// <summary>
        /// Returns a standard configuration for the instrument.
        /// </summary>
        public static Model3600InstrumentConfig StandardConfiguration
        {
            get
            {
                return new Model3600InstrumentConfig();
            }
        }

        public IDictionary ReferenceBusOptions
        {
            get { return refBus; }
        }
        public IDictionary StimSourceOptions
        {
            get { return stim; }
        }

        #endregion

        #region InstrumentConfig Overrides

        protected override void InitializeGlobalConfig()
        {
            // Unlike the Model 3500 table, true here means "Stim 1", which is what IsStim1 in
            // Model3600Program reports when bit 0x80 is clear.
            stim = new ListDictionary();
            AddDefaultValue(stim, true, StimSource1);
            AddDefaultValue(stim, false, StimSource2);

            refBus = new Hashtable();
            // Keys are shown one-based: key 0 gets "Channel 1" and key 15 gets "Channel 16".
            for (int idx = 0; idx < 16; idx++)
            {
                int chan = idx + 1;
                AddDefaultValue(refBus, idx, "Channel " + chan.ToString());
            }
            // Key 16 is the one extra entry, labelled REF.
            AddDefaultValue(refBus, 16, ReferenceBusRef);

            base.InitializeGlobalConfig();
        }

        protected override void InitializeCustomChannelConfig(byte protocol, byte[] data)
        {
            ChannelConfig[] chans = new ChannelConfig[16];

            for (int idx = 0; idx < chans.Length; idx++)
            {
                // Uses the same 59-byte records from offset 51 as the Model 3500, for example
                // channel 15 at 936, with each record's first byte checked against the channel
                // index.
                int offset = 51 + idx * 59;

                if (data[offset] != idx)
                    ThrowFormatError();

                HardwareConfigValue[] highPassValues = ParseSettingBlock(data, offset + 1, 8);
                HardwareConfigValue[] lowPassValues = ParseSettingBlock(data, offset + 17, 8);
                // Reads only 11 gain values here, against 13 on the Model 3500, matching
                // CreateGainConfigValues below.
                HardwareConfigValue[] gainValues = ParseSettingBlock(data, offset + 33, 11);
                chans[idx] = CreateChannelConfig(true, highPassValues, lowPassValues, gainValues);
            }

            // Assigned only after all sixteen records pass the index check.
            _channels = new ChannelConfigCollection(chans);
        }
        #endregion

        #region Virtual Methods

        protected override ChannelConfig CreateChannelConfig(bool isCustom, HardwareConfigValue[] highPassValues, HardwareConfigValue[] lowPassValues, HardwareConfigValue[] gainValues)
        {
            return new Model3600ChannelConfig(isCustom, highPassValues, lowPassValues, gainValues, this);
        }

        /// <summary>
        /// Same sequence as the Model 3500 list without its first two entries: 11 values at indices
        /// 0 to 10, and MaxGainSetting in Model3600Program is 10.
        /// </summary>
        protected override HardwareConfigValue[] CreateGainConfigValues()
        {
            System.Collections.ArrayList gains = new System.Collections.ArrayList();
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
        /// Only the stimulus table is parsed from text; this class has no reference-bus parser.
        /// </summary>
        public bool ParseStimSource(string str)
        {
            return ParseBool(stim, str);
        }
        #endregion
    }
}
