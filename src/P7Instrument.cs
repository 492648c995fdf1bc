/*
 * Implements protocol revision 7 for Model 3600 hardware. It sends the same verb codes as
 * P5Instrument, but its program blocks are 0x24 (36) bytes, so it has its own load, read and write
 * statics. Control status, flash names, instrument name, save-to-flash and take-control go
 * straight to the P5Instrument statics. Instance overrides call EnsureControl before program and
 * flash-name access, as P5Instrument does.
 */
using System;

namespace DRADEREX.Model3500
{
    public class P7Instrument : Model3600HardwareInstrument
    {
        public const byte P7Protocol = 7;

        #region Protocol-Level Methods

        public static byte[] HW_LoadFlashProgram(uint handle, int slot, string errMsg)
        {
            // Check parameters.
            if (slot < 1 || slot > 5)
                throw new ArgumentOutOfRangeException();

            // Prepare the request message data.
            byte b = (byte)slot;
            // Same request as protocol 5: the slot followed by 0x7f, for slots 1 to 5 only.
            byte[] bytes = new byte[] { b, (byte)0x7f };

            // Get response message data.
            byte[] responseData =
                HardwareProviderFactory.Provider.SendMessage(handle,
                    P5Instrument.Verbs_LoadFlashProgram, bytes, errMsg);

            // Extract the response values and return them.
            byte[] result = new byte[0x24];
            // Takes 0x24 (36) bytes from response index 2, one more than protocol 5, so the
            // response must hold at least 38 bytes or Array.Copy throws.
            Array.Copy(responseData, 2, result, 0, 0x24);
            return result;

        }

        public static byte[] HW_ReadActiveProgram(uint handle, string errMsg)
        {
            // Get response message data.
            byte[] responseData =
                HardwareProviderFactory.Provider.SendMessage(handle,
                P5Instrument.Verbs_ReadActiveControlSet, null, errMsg);

            // Extract the response values and return them.
            byte[] result = new byte[0x24];
            // Same 36-byte slice from index 2 as the flash load and read.
            Array.Copy(responseData, 2, result, 0, 0x24);
            return result;
        }

        public static byte[] HW_ReadFlashProgram(uint handle, int slot, string errMsg)
        {
            // Check parameters.
            if (slot < 1 || slot > 5)
                throw new ArgumentOutOfRangeException();

            // Prepare the request message data.
            byte b = (byte)slot;
            byte[] bytes = new byte[] { b, (byte)0x7f };

            // Get response message data.
            byte[] responseData = 
                HardwareProviderFactory.Provider.SendMessage(handle,
                    P5Instrument.Verbs_ReadFlashControlSet, bytes, errMsg);

            // Extract the response values and return them.
            byte[] result = new byte[0x24];
            // The shared verb but a 36-byte slice is what separates this from the P5 read.
            Array.Copy(responseData, 2, result, 0, 0x24);
            return result;
        }

        public static void HW_WriteActiveProgram(uint handle, byte[] buf, string errMsg)
        {
            // With dataLength 0x24, a 36-byte buffer is sent as 37 bytes with 0x7f appended, while
            // a 37-byte one is sent as is.
            P5Instrument.HW_WriteActiveProgramImpl(handle, buf, 0x24, errMsg);
        }

        public static void HW_WriteFlashProgram(uint handle, int slot, byte[] buf, string name, string errMsg)
        {
            // The flash write message for slot 1 and name "X" is 1 + 36 + 1 + 1 + 1 = 40 bytes.
            P5Instrument.HW_WriteFlashProgramImpl(handle, slot, buf, name, 0x24, errMsg);
        }
        #endregion

        #region Instrument Overrides

        public override byte Protocol
        {
            get
            {
                return P7Protocol;
            }
        }

        public P7Instrument(uint handle, string sn, string desc, Model3600InstrumentConfig config)
            : base(handle, sn, desc, config)
        { }

        public override byte[] LoadFlashProgram(int slot)
        {
            EnsureControl();
            // Calls this class's own static, not P5Instrument's, so the 36-byte slice is used.
            return HW_LoadFlashProgram(draderexHandle, slot, this.ToString());
        }

        public override byte[] ReadActiveProgram()
        {
            EnsureControl();
            return HW_ReadActiveProgram(draderexHandle, this.ToString());
        }

        public override void ReadControlStatus(out bool remoteControl, out bool ttlOn)
        {
            // Status and the other non-program requests share P5Instrument's code, since their
            // message layouts do not involve the program block size.
            P5Instrument.HW_ReadControlStatus(draderexHandle, out remoteControl, out ttlOn, this.ToString());
        }

        public override string[] ReadFlashNames()
        {
            EnsureControl();
            return P5Instrument.HW_ReadFlashNames(draderexHandle, this.ToString());
        }

        public override byte[] ReadFlashProgram(int slot)
        {
            EnsureControl();
            return HW_ReadFlashProgram(draderexHandle, slot, this.ToString());
        }

        public override string ReadInstrumentName()
        {
            // SerialNumber is the error text here, as in P5Instrument.
            return P5Instrument.HW_ReadInstrumentName(draderexHandle, SerialNumber);
        }

        public override void SaveActiveProgram(int slot, string name)
        {
            EnsureControl();
            // Save-to-flash sends only the slot and name, so the P5 version applies unchanged.
            P5Instrument.HW_SaveActiveProgram(draderexHandle, slot, name, this.ToString());
        }

        public override void TakeControl(out bool ttlOn)
        {
            P5Instrument.HW_TakeControl(draderexHandle, out ttlOn, this.ToString());
        }

        public override void WriteActiveProgram(byte[] buf)
        {
            EnsureControl();
            // Calls this class's own static so that dataLength 0x24 is checked.
            HW_WriteActiveProgram(draderexHandle, buf, this.ToString());
        }

        public override void WriteFlashProgram(int slot, byte[] buf, string name)
        {
            EnsureControl();
            HW_WriteFlashProgram(draderexHandle, slot, buf, name, this.ToString());
        }

        #endregion
    }
}
