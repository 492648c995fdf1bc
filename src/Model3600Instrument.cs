/*
 * Base for Model 3600 instruments. One constructor passes the instrument type along with a
 * configuration; the other forwards a handle, serial number, description and configuration.
 */
namespace DRADEREX.Model3500
{
    public abstract class Model3600Instrument : Instrument
    {
        #region Properties
        public override InstrumentType InstrumentType
        {
            get
            {
                return InstrumentType.Model3600;
            }
        }

        #endregion

        #region Constructors

        public Model3600Instrument(Model3600InstrumentConfig config)
            : base(InstrumentType.Model3600, config)
        { }

        public Model3600Instrument(uint handle, string sn, string desc, Model3600InstrumentConfig config)
            : base(handle, sn, desc, config)
        { }

        #endregion
    }
}
