/*
 * Binds a Model 3500 program to an instrument slot: slot 0 is the program currently running, and
 * any higher slot is a stored flash program. EnsureData reads the slot's bytes from the instrument
 * when nothing is loaded yet. Save writes the bytes back. OnDataChanged saves the running program
 * automatically while the instrument is under remote control. The constructor's naming and
 * EnsureData's import run between BeginHardwareUpdate and EndHardwareUpdate, and the auto-save
 * check skips while HardwareUpdateInProcess is set.
 */
using System;

namespace DRADEREX.Model3500
{
    public class Model3500HardwareProgram : Model3500Program
    {
        public override bool IsActiveProgram
        {
            get
            {
                return (0 == StorageSlot);
            }
        }
        public override bool IsFlashProgram
        {
            get { return (StorageSlot > 0); }
        }

        public Model3500HardwareProgram(int slot, Model3500HardwareInstrument instr)
            : base(slot, instr)
        {
            // Only negative slots are rejected here; the P5 and P7 flash calls separately reject
            // slots above 5.
            if (slot < 0)
                throw new ArgumentOutOfRangeException(/* Any negative int*/);
            if (slot == 0)
            {
                try
                {
                    BeginHardwareUpdate();
                    Name = "Running Program";
                }
                finally { EndHardwareUpdate(); }
            }
        }

        // Initializes the state from the instrument.
        public override void EnsureData()
        {
            // Does nothing when _data is already set, so the instrument is read only while no data
            // is loaded.
            if (null == _data)
            {
                byte[] buf;
                if (IsActiveProgram)
                    buf = Instrument.ReadActiveProgram();
                else
                    buf = Instrument.ReadFlashProgram(StorageSlot);
                BeginHardwareUpdate();
                ImportData(buf, 0, true);
                EndHardwareUpdate();
            }
        }

        // Saves the state to the instrument.
        public override void Save()
        {
            if (IsActiveProgram)
            {
                byte[] buf = ExportData();
                Instrument.WriteActiveProgram(buf);
                IsDirty = false;
            }
            else
            {
                byte[] buf = ExportData();
                Instrument.WriteFlashProgram(StorageSlot, buf, Name);
                IsDirty = false;
                // Only flash saves record the written bytes as _originalData; an active-program
                // save leaves it as it was.
                _originalData = buf;
            }
        }

        // Auto-save a copy of the changes to the active program.
        protected override void OnDataChanged()
        {
            // Auto-save needs all four conditions: running program, remote control, events not
            // suspended and no hardware update in progress.
            if (IsActiveProgram
                && Instrument.IsRemoteControl
                && !EventsSuspended
                && !HardwareUpdateInProcess)
                Save();
            // Base handling runs whether or not the auto-save happened.
            base.OnDataChanged();
        }
    }
}
