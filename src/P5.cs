/*
 * Implements protocol revision 5 for Model 3500 hardware in two layers. Static HW_ methods build
 * each request's byte payload, send it with a verb code through
 * HardwareProviderFactory.Provider.SendMessage, and cut the values out of the response; program
 * blocks are 0x23 bytes and flash slots run from 1 to 5. Instance overrides forward to these
 * statics with the instrument handle and an error text, calling EnsureControl first except for the
 * control-status, name and take-control requests. P6Instrument reuses all of this and changes only
 * the reported protocol number.
 */
using System;
using System.Text;
using System.Collections;

namespace DRADEREX.Model3500
{
    public class P5Instrument : Model3500HardwareInstrument
    {
        #region Constants

        public const byte P5Protocol = 5;

        /// <summary>
        /// Verb codes are sent as the message type; P7Instrument reuses them.
        /// </summary>
        public const byte Verbs_ReadInstrumentName = 166;
        public const byte Verbs_ReadHardwareConfig = 170;
        public const byte Verbs_ReadActiveControlSet = 176;
        public const byte Verbs_ReadFlashControlSet = 177;
        public const byte Verbs_LoadFlashProgram = 178;
        public const byte Verbs_SaveActiveControlSetToFlash = 179;
        public const byte Verbs_WriteFlashControlSet = 180;
        public const byte Verbs_WriteActiveControlSet = 182;
        public const byte Verbs_ReadFlashNames = 183;
        public const byte Verbs_TakeControl = 185;
        public const byte Verbs_ReadControlStatus = 186;

        /// <summary>
        /// Expected first response byte for a take-control request.
        /// </summary>
        public const byte Responses_TakeControl = 201;

        #endregion

        #region Protocol-Level Methods

        public static byte[] HW_LoadFlashProgram(uint handle, int slot, string errMsg)
        {
            // Check parameters.
            if (slot < 1 || slot > 5)
                throw new ArgumentOutOfRangeException();

            // Prepare the request message data.
            byte b = (byte)slot;
            // The request is the slot byte followed by 0x7f, the same closing byte the write paths
            // call a word separator; for example, slot 3 sends {3, 0x7f}.
            byte[] bytes = new byte[] { b, (byte)0x7f };

            // Get response message data.
            byte[] responseData =
                HardwareProviderFactory.Provider.SendMessage(handle,
                    Verbs_LoadFlashProgram, bytes, errMsg);

            // Extract the response values and return them.
            byte[] result = new byte[0x23];
            // Program bytes start at response index 2 and 0x23 (35) are taken, so the response
            // needs at least 37 bytes or Array.Copy throws.
            Array.Copy(responseData, 2, result, 0, 0x23);
            return result;
        }

        public static byte[] HW_ReadActiveProgram(uint handle, string errMsg)
        {
            // Get response message data.
            byte[] responseData =
                HardwareProviderFactory.Provider.SendMessage(handle,
                Verbs_ReadActiveControlSet, null, errMsg);

            // Extract the response values and return them.
            byte[] result = new byte[0x23];
            // Same 35-byte slice from index 2 as the flash load and read.
            Array.Copy(responseData, 2, result, 0, 0x23);
            return result;
        }

        public static void HW_ReadControlStatus(uint handle, out bool remoteControl, out bool ttlOn, string errMsg)
        {
            // Get response message data.
            byte[] responseData =
                HardwareProviderFactory.Provider.SendMessage(handle,
                    Verbs_ReadControlStatus, null, errMsg);

            // Extract values from response message.
            remoteControl = (1 == responseData[1]);
            // Each flag is true only for a byte of exactly 1: remote control comes from index 1
            // and TTL from index 2.
            ttlOn = (1 == responseData[2]);
        }

        public static string[] HW_ReadFlashNames(uint handle, string errMsg)
        {
            // Get response message data.
            byte[] responseData =
                HardwareProviderFactory.Provider.SendMessage(handle,
                    Verbs_ReadFlashNames, null, errMsg);

            // Extract values from response message.
            string[] names = new string[5];
            ASCIIEncoding ascii = new ASCIIEncoding();
            // Names are zero-terminated ASCII strings starting after the first response byte.
            int start = 1;
            for (int idx = 0; idx < 5; idx++)
            {
                int end = start;
                // Scans to the next zero byte or the buffer end, so an unterminated last name runs
                // to the end.
                for (; end < responseData.Length; end++)
                    if (0 == responseData[end])
                        break;
                // For example, bytes 'A', 0, 'B', 'C', 0 after index 0 give names[0] "A" and
                // names[1] "BC", with start moving 1 → 3 → 6.
                names[idx] = ascii.GetString(responseData, start, end - start).Trim();
                start = end + 1;
                // Stopping early leaves the remaining entries of the five null.
                if (start >= responseData.Length)
                    break;
            }

            return names;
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
                    Verbs_ReadFlashControlSet, bytes, errMsg);

            // Extract the response values and return them.
            byte[] result = new byte[0x23];
            // Same 35-byte slice as the load and active reads.
            Array.Copy(responseData, 2, result, 0, 0x23);
            return result;
        }

        /// <summary>
        /// Returns the whole response without slicing or length checks.
        /// </summary>
        public static byte[] HW_ReadHardwareConfig(uint handle, string errMsg)
        {
            // Get response message data.
                return 
                    HardwareProviderFactory.Provider.SendMessage(handle,
                        Verbs_ReadHardwareConfig, null, errMsg);
        }

        public static string HW_ReadInstrumentName(uint handle, string errMsg)
        {
            // Get response message data.
            byte[] responseData =
                HardwareProviderFactory.Provider.SendMessage(handle, Verbs_ReadInstrumentName,
                    null, errMsg);

            // Extract values from response message.
            return HardwareProviderFactory.Provider.ParseString(responseData, 1, 18);
        }

        public static void HW_SaveActiveProgram(uint handle, int slot, string name, string errMsg)
        {
            // Check parameters.
            if (slot < 1 || slot > 5)
                throw new ArgumentOutOfRangeException();
            // An empty name is allowed and sends only the terminator after the slot.
            if (null == name)
                throw new ArgumentNullException();

            // Prepare the request message data.
            ASCIIEncoding ascii = new ASCIIEncoding();
            // ASCIIEncoding substitutes '?' for any character outside ASCII.
            byte[] nameBytes = ascii.GetBytes(name);
            ArrayList byteList = new ArrayList();
            byte b;
            b = (byte)slot; byteList.Add(b);
            byteList.AddRange(nameBytes);
            b = (byte)0; byteList.Add(b); // string terminator
            b = (byte)0x7f; byteList.Add(b); // word seperator
            // For example, slot 2 and name "AB" give {2, 0x41, 0x42, 0, 0x7f}.
            byte[] bytes = (byte[])byteList.ToArray(typeof(byte));

            // Get response message data.
            HardwareProviderFactory.Provider.SendMessage(handle,
                Verbs_SaveActiveControlSetToFlash, bytes, errMsg);
        }

        public static void HW_TakeControl(uint handle, out bool ttlOn, string errMsg)
        {
            // Get response message data.
            byte[] responseData =
                HardwareProviderFactory.Provider.SendMessage(handle, Verbs_TakeControl, null, errMsg);

            // Check for an ACK (response expected).
            if (Responses_TakeControl != responseData[0])
                throw new InstrumentException(DRADEREX.Model3500.ErrorCode.P5_CommandNotAcknowledged, errMsg);

            // Extract values from response message.
            ttlOn = (1 == responseData[1]);
        }

        public static void HW_WriteActiveProgram(uint handle, byte[] buf, string errMsg)
        {
            // Program blocks for protocol 5 are 0x23 (35) bytes.
            HW_WriteActiveProgramImpl(handle, buf, 0x23, errMsg);
        }

        public static void HW_WriteFlashProgram(uint handle, int slot, byte[] buf, string name, string errMsg)
        {
            HW_WriteFlashProgramImpl(handle, slot, buf, name, 0x23, errMsg);
        }

        public static void HW_WriteActiveProgramImpl(uint handle, byte[] buf, int dataLength, string errMsg)
        {
            // First validate.
            if (null == buf)
                throw new ArgumentNullException();
            // A buffer of exactly dataLength bytes gets 0x7f appended in a new array, so the
            // caller's array stays unchanged and 35 bytes become 36. A buffer already one byte
            // longer is sent as is, without checking its last byte. Any other length is rejected.
            if (dataLength == buf.Length)
            {
                // add a terminator
                byte[] tmpBuf = new byte[dataLength + 1];
                Array.Copy(buf, 0, tmpBuf, 0, dataLength);
                tmpBuf[dataLength] = (byte)0x7f;
                buf = tmpBuf;
            }
            else if (dataLength + 1 != buf.Length)
                throw new ArgumentOutOfRangeException();

            // Write to the instrument.
            HardwareProviderFactory.Provider.SendMessage(handle,
                Verbs_WriteActiveControlSet, buf, errMsg);
        }

        public static void HW_WriteFlashProgramImpl(uint handle, int slot, byte[] buf, string name, int dataLength, string errMsg)
        {
            // Check parameters.
            if (slot < 1 || slot > 5)
                throw new ArgumentOutOfRangeException();
            if (null == buf || null == name)
                throw new ArgumentNullException();
            // Longer buffers are accepted; only the first dataLength bytes are copied below.
            if (buf.Length < dataLength)
                throw new ArgumentOutOfRangeException();

            // Prepare the request message data.
            ASCIIEncoding ascii = new ASCIIEncoding();
            byte[] nameBytes = ascii.GetBytes(name);
            ArrayList byteList = new ArrayList();
            byte b;
            b = (byte)slot; byteList.Add(b);
            for (int idx = 0; idx < dataLength; idx++)
                byteList.Add(buf[idx]);
            byteList.AddRange(nameBytes);
            b = (byte)0; byteList.Add(b); // string terminator
            b = (byte)0x7f; byteList.Add(b); // word seperator
            // The message is the slot, dataLength program bytes, the ASCII name, 0 and 0x7f; for
            // protocol 5, slot 1 and name "X" make 1 + 35 + 1 + 1 + 1 = 39 bytes.
            byte[] bytes = (byte[])byteList.ToArray(typeof(byte));

            // Get response message data.
            HardwareProviderFactory.Provider.SendMessage(handle,
                Verbs_WriteFlashControlSet, bytes, errMsg);
        }

        #endregion

        #region Instrument Overrides

        public override byte Protocol
        {
            get
            {
                return P5Protocol;
            }
        }

        public P5Instrument(uint handle, string sn, string desc, Model3500InstrumentConfig config)
            : base(handle, sn, desc, config)
        { }

        public override byte[] LoadFlashProgram(int slot)
        {
            EnsureControl();
            // The instrument's ToString text is passed as the error message.
            return P5Instrument.HW_LoadFlashProgram(draderexHandle, slot, this.ToString());
        }

        public override byte[] ReadActiveProgram()
        {
            EnsureControl();
            return P5Instrument.HW_ReadActiveProgram(draderexHandle, this.ToString());
        }

        public override void ReadControlStatus(out bool remoteControl, out bool ttlOn)
        {
            // Status is read without EnsureControl.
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
            return P5Instrument.HW_ReadFlashProgram(draderexHandle, slot, this.ToString());
        }

        public override string ReadInstrumentName()
        {
            // Passes SerialNumber rather than ToString as the error text, and skips EnsureControl.
            return P5Instrument.HW_ReadInstrumentName(draderexHandle, SerialNumber);
        }

        public override void SaveActiveProgram(int slot, string name)
        {
            EnsureControl();
            P5Instrument.HW_SaveActiveProgram(draderexHandle, slot, name, this.ToString());
        }

        public override void TakeControl(out bool ttlOn)
        {
            P5Instrument.HW_TakeControl(draderexHandle, out ttlOn, this.ToString());
        }

        public override void WriteActiveProgram(byte[] buf)
        {
            EnsureControl();
            P5Instrument.HW_WriteActiveProgram(draderexHandle, buf, this.ToString());
        }

        public override void WriteFlashProgram(int slot, byte[] buf, string name)
        {
            EnsureControl();
            P5Instrument.HW_WriteFlashProgram(draderexHandle, slot, buf, name, this.ToString());
        }
        #endregion

    }

    /// <summary>
    /// Protocol 6 differs only in its Protocol value; messages, verbs and 35-byte program blocks
    /// are all inherited from P5Instrument.
    /// </summary>
    public class P6Instrument : P5Instrument
    {
        public const byte P6Protocol = 6;

        public override byte Protocol
        {
            get
            {
                return P6Protocol;
            }
        }

        public P6Instrument(uint handle, string sn, string desc, Model3500InstrumentConfig config)
            : base(handle, sn, desc, config)
        { }
    }
}
