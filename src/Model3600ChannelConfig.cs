/*
 * Model 3600 channel configuration that differs from ChannelConfig only in its reference options.
 * CreateChannelReferenceOptions builds a new table on each call, mapping true to the instrument's
 * "Bus" text and false to "GND". Model3600InstrumentConfig creates these objects and passes itself
 * as the owning configuration.
 */
namespace DRADEREX.Model3500
{
    public class Model3600ChannelConfig : ChannelConfig
    {
        #region Constants

        // As reported by the instrument
        private const string ChannelReferenceBus = "Bus";
        private const string ChannelReferenceGround = "GND";

        #endregion

        #region Constructors

        public Model3600ChannelConfig(bool isCustom, HardwareConfigValue[] highPassValues, HardwareConfigValue[] lowPassValues, HardwareConfigValue[] gainValues, Model3600InstrumentConfig instrConfig)
            : base(isCustom, highPassValues, lowPassValues, gainValues, instrConfig)
        { }

        #endregion

        #region ChannelConfig Overrides

        protected override System.Collections.IDictionary CreateChannelReferenceOptions()
        {
            System.Collections.Specialized.ListDictionary options = new System.Collections.Specialized.ListDictionary();
            AddDefaultValue(options, true, ChannelReferenceBus);
            AddDefaultValue(options, false, ChannelReferenceGround);
            return options;
        }
        #endregion
    }
}
