/*
 * Parses a monitor's EDID block, read from the registry value EDID under the device's Device
 * Parameters key. The constructor reads the raw bytes and scans the 18-byte display descriptors
 * for the serial number and name strings only when the header, length and checksum pass. The other
 * properties decode fixed byte offsets when they are read. Every read goes through ReadBytes or
 * ReadByte on the shared _edid array, so those properties need a valid EDID and throw when _edid
 * is null.
 */
namespace DisplayProvider
{
    using System;
    using System.Linq;
    using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
    using IXVEVO.TouchpointAnalyticsClient.Providers.Display;
    using Microsoft.Win32;

    internal class EDID
    {
        /// <summary>
        /// Filled with the device ID by _regLocation; for example the ID DISPLAY\ABC1234\1&amp;2
        /// gives SYSTEM\CurrentControlSet\Enum\DISPLAY\ABC1234\1&amp;2\Device Parameters under
        /// HKLM.
        /// </summary>
        private const string EDIDREGISTRYPATHFORMAT = @"SYSTEM\CurrentControlSet\Enum\{0}\Device Parameters";
        private const string EDIDREGISTRYPATHFORMATFALLBACK = @"ENUM\Monitors\{0}\Device Parameters";
        private const string KEYNAME = "EDID";
        /// <summary>
        /// The base block holds four 18-byte descriptors at offsets 54, 72, 90 and 108. Each one
        /// starts with a 5-byte header followed by 13 data bytes.
        /// </summary>
        private const int DESCRIPTORSTARTINDEX = 54;
        private const int DESCRIPTORBLOCKLENGTH = 18;
        private const int DESCRIPTORHEADERLENGTH = 5;
        private const int DESCRIPTORDATALENGTH = 13;

        private string _displayName;
        private string _serialnumber;
        private string _deviceID;
        /// <summary>
        /// Raw EDID bytes; stays null when the registry key is missing, and CheckEdid then reports
        /// the block as invalid.
        /// </summary>
        public byte[] _edid;

        private string _regLocation
        {
            get
            {
                return string.Format(EDIDREGISTRYPATHFORMAT, _deviceID);
            }
        }

        /// <summary>
        /// Fixed 8-byte pattern that starts every EDID; CheckEdid compares bytes 0 to 7 against it.
        /// </summary>
        private readonly byte[] EDIDHEADER = new byte[] { 0, 255, 255, 255, 255, 255, 255, 0 };
        /// <summary>
        /// Descriptor headers are three zero bytes, a tag byte and a zero; tag 255 marks the serial
        /// number string and tag 252 the display name string.
        /// </summary>
        private readonly byte[] SERIALNUMBERHEADER = new byte[] { 0, 0, 0, 255, 0 };
        private readonly byte[] DISPLAYNAMEHEADER = new byte[] { 0, 0, 0, 252, 0 };

        public EDID(string deviceID)
        {
            this._deviceID = deviceID;
            ReadRawEDID();

            // Order matters: the descriptor scan indexes _edid, so it runs only after the raw
            // bytes are loaded and validated. On an invalid block the name and serial fields stay
            // null, and their properties return empty strings.
            if (IsValidEDID)
            {
                DescriptorEnumerator();
            }
        }

        /// <summary>
        /// Check REG_BINARY at HKR, "EDID",,...
        /// In \HKLM\System\CurrentControlSet\Enum\DISPLAY\{ProductId}\{InstanceId}\Device Parameters
        /// </summary>
        private void ReadRawEDID()
        {
            // The subkey check runs first, so a device without a Device Parameters key leaves
            // _edid null instead of reading a missing key.
            if (RegistryUtils.SubKeyExists(Registry.LocalMachine, _regLocation))
            {
                _edid = RegistryUtils.ReadValue<byte[]>(RegistryHive.LocalMachine, _regLocation, KEYNAME);
            }
        }

        public bool IsValidEDID
        {
            get
            {
                // Runs the full check again, checksum included, on every access.
                return CheckEdid();
            }
        }

        public Version EDIDVersion
        {
            get
            {
                // Bytes 18 and 19 hold the version and the revision; for example 1 and 4 give 1.4.
                return new Version(MajorVersion, Revision);
            }
        }

        public string DeviceSerialNumber
        {
            get
            {
                if (!string.IsNullOrEmpty(_serialnumber))
                {
                    return _serialnumber;
                }

                return String.Empty;
            }
        }

        public string DisplayName
        {
            get
            {
                if (!string.IsNullOrEmpty(_displayName))
                {
                    return _displayName;
                }

                return String.Empty;
            }
        }

        /// <summary>
        /// Returns the inches from byte
        /// </summary>
        public uint ScreenHeight
        {
            get
            {
                // Byte 0x16 holds the vertical size in centimetres (0x15 the horizontal one),
                // truncated to whole inches; for example 34 cm gives 13.39 and so 13.
                return CmsToInches(ReadByte(0x16));
            }
        }

        public uint ScreenWidth
        {
            get
            {
                return CmsToInches(ReadByte(0x15));
            }
        }

        public DateTime? ManufacturerDate
        {
            get
            {
                // Week and year are passed as the decimal strings from ManufactureWeek and
                // ManufactureYear.
                return Utils.FirstDateOfWeek(this.ManufactureWeek, this.ManufactureYear);
            }
        }

        public string ProductCode
        {
            get
            {
                // Bytes 10 and 11 hold the product code low byte first, so they are swapped to
                // print the high byte first; bytes 0x34 and 0x12 give "1234".
                var productId = new byte[] { this.ReadByte(11), this.ReadByte(10) };
                return BitConverter.ToString(productId).Replace("-", String.Empty);
            }
        }

        public string ManufacturerCode
        {
            get
            {
                var code = this.ManufacturerId;
                // ManufacturerId reads bytes 8 and 9 low byte first; this swap moves byte 8 into
                // the high position, where the first letter's bits sit.
                code = (code & 0xFF00) >> 8 | (code & 0xFF) << 8;

                /* Manufacture ID is encoded in edid as 3 5-bit unpacked numbers, each is converted to their respective letter */
                var thirdLetter = 65u + (code & 31) - 1;
                // Each 5-bit value is a letter in which 1 is A. For example, bytes 0x04 and 0x43
                // give 0x0443, which splits into 1, 2 and 3, so the code is ABC.
                var secondLetter = 65u + ((code >> 5) & 31) - 1;
                var firstLetter = 65u + ((code >> 10) & 31) - 1;

                return $"{Convert.ToChar(firstLetter)}{Convert.ToChar(secondLetter)}{Convert.ToChar(thirdLetter)}";
            }
        }

        /// <summary>
        /// Verify header, 128 bit size, and if data is valid
        /// </summary>
        /// <returns>If EDID is valid edid structure</returns>
        private bool CheckEdid()
        {
            bool isvalid = false;

            // The tests run left to right, so the null test guards the length and header reads;
            // the length must be a whole number of 128-byte blocks.
            if (_edid != null && _edid.Length % 128 == 0 && ReadBytes(0, 8).SequenceEqual(EDIDHEADER))
            {
                // The sum of the first 128 bytes modulo 256 must be 0; the last byte of the block
                // is set so that this holds.
                isvalid = VerifyChecksum() == 0;
            }

            return isvalid;
        }

        private byte MajorVersion => this.ReadByte(18);

        private byte Revision => this.ReadByte(19);

        public string ManufactureWeek => Convert.ToString(this.ReadByte(16));

        private UInt32 ManufacturerId => (UInt32)ReadInt(8, 0, 16);

        /// <summary>
        /// Byte 17 holds years counted from 1990, and the sum is returned as a decimal string.
        /// </summary>
        public string ManufactureYear => Convert.ToString(this.ReadByte(17) + 1990);

        /// <summary>
        /// Get the discriptor as nullterminated string
        /// </summary>
        /// <param name="text">Full text</param>
        /// <returns>Cleaned up text</returns>
        private string GetASCIIString(byte[] text)
        {
            // Trim drops the whitespace that pads strings shorter than the 13 data bytes,
            // including the newline that ends EDID text descriptors.
            return System.Text.Encoding.ASCII.GetString(text).Trim();
        }

        /// <summary>
        /// Converts centimeters to inches
        /// </summary>
        /// <param name="v">value in Cempimeter</param>
        /// <returns>value in inches</returns>
        private UInt32 CmsToInches(byte v)
        {
            return (UInt32)(v * 0.393701);
        }

        /// <summary>
        /// Calculate the checksum of the block
        /// </summary>
        /// <returns>Integer 0 if valid</returns>
        private int VerifyChecksum()
        {
            return _edid.Take(128).Aggregate(0, (i, b) => (i + b) % 256);
        }

        /// <summary>
        /// Start prooccessing the edid descriptors.
        /// </summary>
        private void DescriptorEnumerator()
        {
            // For a 128-byte EDID the bound is 110, so offsets 54, 72, 90 and 108 are read. A
            // later descriptor of the same kind overwrites an earlier one.
            for (int offSet = DESCRIPTORSTARTINDEX; offSet < _edid.Length - DESCRIPTORBLOCKLENGTH; offSet += DESCRIPTORBLOCKLENGTH)
            {
                byte[] types = ReadBytes(offSet, DESCRIPTORHEADERLENGTH);
                if (types.SequenceEqual(SERIALNUMBERHEADER))
                {
                    _serialnumber = GetASCIIString(ReadBytes(offSet + DESCRIPTORHEADERLENGTH, DESCRIPTORDATALENGTH));
                }
                else if (types.SequenceEqual(DISPLAYNAMEHEADER))
                {
                    _displayName = GetASCIIString(ReadBytes(offSet + DESCRIPTORHEADERLENGTH, DESCRIPTORDATALENGTH));
                }
            }
        }

        /// <summary>
        /// Returns a bit -- either 0 or 1
        /// </summary>
        /// <param name="bytesOffset">Bytes offset</param>
        /// <param name="bitsOffset">Bits offset</param>
        /// <returns>True if contains 1</returns>
        private bool ReadBit(int bytesOffset, int bitsOffset)
        {
            return ReadInt(bytesOffset, bitsOffset, 1) != 0uL;
        }

        private byte ReadByte(int bytesOffset)
        {
            return this._edid[bytesOffset];
        }

        /// <summary>
        /// Reads the specified number of bytes starting from the given offset from the byte data.
        /// </summary>
        /// <param name="bytesOffset">The offset in the byte array from where to start reading.</param>
        /// <param name="bytesCount">The number of bytes to read.</param>
        /// <returns></returns>
        private byte[] ReadBytes(int bytesOffset, int bytesCount)
        {
            var bytes = new byte[bytesCount];
            // Array.Copy throws when the requested range runs past the end of _edid.
            Array.Copy(this._edid, bytesOffset, bytes, 0, bytesCount);

            return bytes;
        }

        /// <summary>
        /// Gets an integer value in the specified number of bits number starting from the given offset.
        /// </summary>
        /// <param name="bytesOffset">The offset in the byte array from where to start reading bytes.</param>
        /// <param name="bitsOffset">The offset within the starting byte from where to start reading bits.</param>
        /// <param name="bitCounts">The number of bits to read.</param>
        /// <returns>An integer value containing the read bits.</returns>
        private ulong ReadInt(int bytesOffset, int bitsOffset, int bitCounts)
        {
            // A bit offset of 8 or more is folded into the byte offset; for example (2, 11)
            // becomes (3, 3).
            if (bitsOffset >= 8)
            {
                bytesOffset += bitsOffset / 8;
                bitsOffset = bitsOffset % 8;
            }

            // Reads only the whole bytes that the bit count needs, then pads to 8 with zeros so
            // that the eight-byte assembly below can index freely.
            var bytes = this.ReadBytes(bytesOffset, (int)Math.Ceiling((double)bitCounts / 8));
            Array.Resize(ref bytes, 8);
            uint lowBits = bytes[0] | ((uint)bytes[1] << 8) | ((uint)bytes[2] << 16) | ((uint)bytes[3] << 24);
            // The bytes are joined little-endian into one 64-bit value, with byte 0 in the lowest
            // bits.
            ulong value = ((ulong)(uint)(bytes[4] | (bytes[5] << 8) | (bytes[6] << 16) | (bytes[7] << 24)) << 32) | lowBits;

            /* Shift right to drop the bits before the offset. */
            if (bitsOffset > 0)
            {
                value >>= bitsOffset;
            }

            /* Number of high bits to clear above the requested bit count */
            bitCounts = 64 - bitCounts;
            /* This is known as bit fiddling */
            value =  value << bitCounts >> bitCounts;

            // The left-then-right shift by 64 minus the bit count clears every higher bit.
            // ReadInt(8, 0, 16) shifts by 48 and keeps only bytes 8 and 9.
            return value;
        }
    }
}
