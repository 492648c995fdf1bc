/*
 * Model 3500 program layer that reads and writes two flags packed into the global bits byte of the
 * program data. Each getter calls EnsureData first so the bytes are loaded. Each setter suspends
 * events, changes only its one bit, marks the program dirty and raises OnDataChanged when the
 * value actually differs, then resumes events.
 */
namespace DRADEREX.Model3500
{
    public abstract class Model3500Program : Program
    {
        protected override int MaxGainSetting
        {
            get
            {
                // 12 is the last index of the 13 gain values Model3500InstrumentConfig lists.
                return 12;
            }
        }

        public override InstrumentType InstrumentType
        {
            get
            {
                return InstrumentType.Model3500;
            }
        }

        public bool ReferenceBusIsBNC
        {
            get
            {
                EnsureData();
                // Bit 0x40 clear means BNC; for example, a global byte of 0xC0 reads false and
                // 0x80 reads true.
                return (0 == (_data[DataOffset_GlobalBits] & 0x40));
            }
            set
            {
                SuspendEvents();

                EnsureData();
                // Writing the current value leaves the data, the dirty flag and change
                // notification alone.
                if (value != ReferenceBusIsBNC)
                {
                    int tmp = _data[DataOffset_GlobalBits];
                    // Clears the bit first, then sets it only for the non-BNC case, so the byte's
                    // other bits are kept.
                    tmp &= ~0x40;
                    if (!value)
                        tmp |= 0x40;
                    _data[DataOffset_GlobalBits] = (byte)tmp;

                    IsDirty = true;
                    OnDataChanged();
                }
                ResumeEvents();
            }
        }

        public bool StimJoined
        {
            get
            {
                EnsureData();
                // Joined when bit 0x80 is set, the opposite sense of the 0x40 reference-bus bit.
                return (0x80 == (_data[DataOffset_GlobalBits] & 0x80));
            }
            set
            {
                SuspendEvents();
                EnsureData();
                if (value != StimJoined)
                {
                    int tmp = _data[DataOffset_GlobalBits];
                    tmp &= ~0x80;
                    if (value)
                        tmp |= 0x80;
                    _data[DataOffset_GlobalBits] = (byte)tmp;

                    IsDirty = true;
                    OnDataChanged();
                }
                ResumeEvents();
            }
        }

        public Model3500Program(int slot, Instrument instr)
            : base(35, slot, instr)
        {
        }
    }
}
