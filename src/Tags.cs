using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace DicomItemReader
{
    /// <summary>
    /// VR codes hold the first character in the high byte ('S','Q' gives 0x5351), as
    /// Reader.readItemHeader builds them. Tags hold the group in the high half, as
    /// WarpedStream.readTag returns them.
    /// </summary>
    class Tags
    {
        public const ushort DATA_TYPE_AE = 0x4145;
        public const ushort DATA_TYPE_AS = 0x4153;
        public const ushort DATA_TYPE_CS = 0x4353;
        public const ushort DATA_TYPE_DA = 0x4441;
        public const ushort DATA_TYPE_DS = 0x4453;
        public const ushort DATA_TYPE_DT = 0x4454;
        public const ushort DATA_TYPE_FD = 0x4644;
        public const ushort DATA_TYPE_FL = 0x464C;
        public const ushort DATA_TYPE_IS = 0x4953;
        public const ushort DATA_TYPE_LO = 0x4C4F;
        public const ushort DATA_TYPE_LT = 0x4C54;
        public const ushort DATA_TYPE_OB = 0x4F42;
        public const ushort DATA_TYPE_OF = 0x4F46;
        public const ushort DATA_TYPE_OW = 0x4F57;
        public const ushort DATA_TYPE_PN = 0x504E;
        public const ushort DATA_TYPE_SH = 0x5348;
        public const ushort DATA_TYPE_SL = 0x534C;
        public const ushort DATA_TYPE_SQ = 0x5351;
        public const ushort DATA_TYPE_SS = 0x5353;
        public const ushort DATA_TYPE_ST = 0x5354;
        public const ushort DATA_TYPE_TM = 0x544D;
        public const ushort DATA_TYPE_UI = 0x5549;
        public const ushort DATA_TYPE_UL = 0x554C;
        public const ushort DATA_TYPE_UN = 0x554E;
        public const ushort DATA_TYPE_US = 0x5553;
        public const ushort DATA_TYPE_UT = 0x5554;

        public const uint ITEM_TAG = 0xFFFEE000;
        public const uint ITEM_DELIMITATION_TAG_TAG = 0xFFFEE00D;
        public const uint SEQUENCE_END_TAG = 0xFFFEE0DD;

        /// <summary>
        /// Eight upper-case hex digits, group first. For example, 0x00100020 gives 00100020.
        /// </summary>
        public static string ToHexString(uint tag)
        {
            return tag.ToString("X8");
        }

        /// <summary>
        /// Text VRs decode as ISO-8859-1 without trailing padding. Numeric VRs, those with a fixed
        /// length in VRs.getLen, read every value in the given byte order and join them with '\'.
        /// Any other VR shows its bytes as upper-case hex.
        /// </summary>
        public static string VFdecoding(ushort VR, byte[] value, WarpedStream.byteOrder order)
        {
            if (VRs.IsStringValue(VR))
                return Encoding.GetEncoding("ISO-8859-1").GetString(value).TrimEnd(' ', '\0');
            uint size = VRs.getLen(VR);
            if (size == 0)
                return Convert.ToHexString(value);
            WarpedStream stream = new WarpedStream(new MemoryStream(value), order);
            List<string> values = new List<string>();
            while (stream.getPostion() + size <= value.Length)
            {
                object val;
                if (VR == DATA_TYPE_US)
                    val = stream.readUshort();
                else if (VR == DATA_TYPE_SS)
                    val = stream.readShort();
                else if (VR == DATA_TYPE_UL)
                    val = stream.readUint();
                else if (VR == DATA_TYPE_SL)
                    val = stream.readInt();
                else if (VR == DATA_TYPE_FL)
                    val = stream.readSingle();
                else
                    val = stream.readDouble();
                values.Add(Convert.ToString(val, CultureInfo.InvariantCulture));
            }
            return String.Join("\\", values);
        }

        /// <summary>
        /// The inverse of VFdecoding. An empty string gives no bytes.
        /// </summary>
        public static byte[] VFencoding(ushort VR, string valStr, WarpedStream.byteOrder order)
        {
            if (valStr.Length == 0)
                return new byte[0];
            if (VRs.IsStringValue(VR))
                return Encoding.GetEncoding("ISO-8859-1").GetBytes(valStr);
            if (VRs.getLen(VR) == 0)
                return Convert.FromHexString(valStr);
            MemoryStream data = new MemoryStream();
            WarpedStream stream = new WarpedStream(data, order);
            foreach (string val in valStr.Split('\\'))
            {
                if (VR == DATA_TYPE_US)
                    stream.writeUshort(ushort.Parse(val, CultureInfo.InvariantCulture));
                else if (VR == DATA_TYPE_SS)
                    stream.writeShort(short.Parse(val, CultureInfo.InvariantCulture));
                else if (VR == DATA_TYPE_UL)
                    stream.writeUint(uint.Parse(val, CultureInfo.InvariantCulture));
                else if (VR == DATA_TYPE_SL)
                    stream.writeInt(int.Parse(val, CultureInfo.InvariantCulture));
                else if (VR == DATA_TYPE_FL)
                    stream.writeSingle(float.Parse(val, CultureInfo.InvariantCulture));
                else
                    stream.writeDouble(double.Parse(val, CultureInfo.InvariantCulture));
            }
            return data.ToArray();
        }

        /// <summary>
        /// Encodes as above, then zero-pads or cuts the bytes to exactly len.
        /// </summary>
        public static byte[] VFencoding(ushort VR, string valStr, WarpedStream.byteOrder order, uint len)
        {
            byte[] data = VFencoding(VR, valStr, order);
            Array.Resize(ref data, (int)len);
            return data;
        }
    }
}
