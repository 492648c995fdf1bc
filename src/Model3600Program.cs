/*
 * Model 3600 program layer that adds a reference channel byte and a stimulus-source bit to
 * Program, plus change tracking that accounts for the instrument's headstage gain.
 * GetStateCheckpoint packs the base checkpoint together with the current HeadstageGain.
 * GetDataChangedFlags unpacks that pair later: if the gain has moved, every flag is set; otherwise
 * the base comparison decides.
 */
using System;

namespace DRADEREX.Model3500
{
    public abstract class Model3600Program : Program
    {
        #region Constants

        protected readonly int DataOffset_GlobalReference = 35;
        protected readonly int MinRefChannelSetting = 0x00;
        /// <summary>
        /// 0x10 is 16, the REF key in Model3600InstrumentConfig's reference table; 0 to 15 are
        /// labelled channels 1 to 16 there.
        /// </summary>
        protected readonly int MaxRefChannelSetting = 0x10;
        protected override int MaxGainSetting
        {
            get
            {
                return 10;
            }
        }

        #endregion

        #region Constructors

        public Model3600Program(int slot, Instrument instr)
            : base(36, slot, instr) { }

        #endregion

        #region Properties

        public override InstrumentType InstrumentType
        {
            get
            {
                return InstrumentType.Model3600;
            }
        }

        public int ReferenceChannel
        {
            get
            {
                EnsureData();
                return _data[DataOffset_GlobalReference];
            }
            set
            {
                // The range is checked before events are suspended, so a rejected value leaves
                // both the event state and the data unchanged.
                if (value < MinRefChannelSetting || value > MaxRefChannelSetting)
                    throw new ArgumentOutOfRangeException();
                SuspendEvents();
                EnsureData();
                // Writes, marks dirty and notifies only on a real change.
                if (value != _data[DataOffset_GlobalReference])
                {
                    _data[DataOffset_GlobalReference] = (byte)value;
                    IsDirty = true;
                    OnDataChanged();
                }
                ResumeEvents();
            }
        }

        public bool IsStim1
        {
            get
            {
                EnsureData();
                // Bit low indicates Stim 1.  Bit high indicates Stim 2.
                return (0 == (_data[DataOffset_GlobalBits] & (0x80)));
            }
            set
            {
                SuspendEvents();
                EnsureData();
                if (value != IsStim1)
                {
                    int tmp = _data[DataOffset_GlobalBits];
                    // Clears the bit, then sets it only for Stim 2, keeping the byte's other bits.
                    tmp &= ~(0x80);
                    if (!value)
                        tmp |= 0x80;
                    _data[DataOffset_GlobalBits] = (byte)tmp;

                    IsDirty = true;
                    OnDataChanged();
                }
                ResumeEvents();
            }
        }

        #endregion

        #region Model3600Program Overrides

        public override bool[] GetDataChangedFlags(object state)
        {
            // Extract the head stage gain from the object.
            object obj = null; // Object param
            // int.MinValue is the fallback when the state lacks a usable gain; unless
            // HeadstageGain equals it, this forces the all-changed branch.
            int oldHeadstageGain = int.MinValue;
            object[] objs = state as object[];
            // Expects the two-element array from GetStateCheckpoint; any other state leaves obj
            // null and the gain at its fallback.
            if (null != objs && objs.Length > 1)
            {
                obj = objs[0];
                // A second element that is not a boxed int is ignored by the empty catch.
                try { oldHeadstageGain = (int)objs[1]; }
                catch { }
            }

            // Detect a change in head stage gain.
            bool[] hasChanged;
            Model3600InstrumentConfig instrConfig = (Model3600InstrumentConfig)Instrument.Configuration;
            if (oldHeadstageGain != instrConfig.HeadstageGain)
            {
                // All channels should change.
                hasChanged = new bool[17];
                // For example, a checkpoint gain of 5 against a current gain of 10 marks all 17
                // entries changed without consulting the base comparison.
                for (int idx = 0; idx < hasChanged.Length; idx++)
                    hasChanged[idx] = true;
            }
            else
            {
                // Find the channels that have changed.
                hasChanged = base.GetDataChangedFlags(obj);
            }
            return hasChanged;
        }

        public override object GetStateCheckpoint()
        {
            // Element 0 holds the base checkpoint and element 1 the headstage gain;
            // GetDataChangedFlags reads them in that order.
            object[] objs = new object[2];
            objs[0] = base.GetStateCheckpoint();

            Model3600InstrumentConfig instrConfig = (Model3600InstrumentConfig)Instrument.Configuration;
            objs[1] = instrConfig.HeadstageGain;

            return objs;
        }

        #endregion
    }
}
