/*
 * Instrument models; Unknown is zero, so default values mean unknown.
 */
namespace DRADEREX.Model3500 {
    public enum InstrumentType { Unknown = 0, Model3500 = 1, Model3600 = 2 }

}
