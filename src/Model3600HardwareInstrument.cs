/*
 * Marks Model 3600 instruments reached through real hardware. It turns each program index into a
 * Model3600HardwareProgram, where index 0 is the running program and higher indexes are flash
 * slots.
 */
namespace DRADEREX.Model3500
{
    public abstract class Model3600HardwareInstrument : Model3600Instrument
    {
        #region Properties

        public override bool IsHardwareBased
        {
            get { return true; }
        }

        #endregion

        #region Constructors

        public Model3600HardwareInstrument(uint handle, string sn, string desc, Model3600InstrumentConfig config)
            : base(handle, sn, desc, config)
        { }

        #endregion

        #region Instrument Overrides

        protected override Program CreateProgram(int index)
        {
            return new Model3600HardwareProgram(index, this);
        }

        #endregion
    }
}
