/*
 * Holds one parsed data element (tag, VR, length, and either raw value bytes or a list of child
 * elements) and turns it back into bytes. Setting the tag through the property fills in the VR
 * and, when one is known, a fixed length from the VRs lookup, so readers must set the tag before
 * they overwrite VR and len. showValue and setValue convert between value bytes and text through
 * Tags, using the element's byte order. serial walks the element recursively. A leaf becomes a
 * header plus a padded value, sized by getSerialLen. A container becomes an undefined-length
 * header, then each child, then a closing delimiter.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace DicomItemReader
{
    struct DataElement
    {
        /// <summary>
        /// Raw tag. Assigning it directly skips the VR and length lookup done by the property, and
        /// serial reads this field rather than the property.
        /// </summary>
        public uint _tag;
        public uint tag
        {
            get { return _tag; }
            set
            {
                _tag = value;
                // The VR and fixed length both come from lookups on the tag. A later assignment of
                // VR or len read from the stream replaces them, but assigning the tag afterwards
                // would overwrite those values. A lookup length of 0 leaves len as it was.
                VR = VRs.GetVR(value);
                uint len = VRs.getLen(VR);
                if (len != 0)
                    this.len = len;
            }
        }
        /// <summary>
        /// Byte order for the length field and for value encoding and decoding; the tag bytes do
        /// not follow it.
        /// </summary>
        public WarpedStream.byteOrder bytOrder;
        /// <summary>
        /// Decides whether serial writes VR bytes; when false, a leaf header is the tag followed by
        /// a 4-byte length.
        /// </summary>
        public bool explicitVR;
        public ushort VR;
        /// <summary>
        /// Declared value length. 0xFFFFFFFF marks undefined length, which readItem turns into a
        /// container for sequences and items.
        /// </summary>
        public uint len;
        /// <summary>
        /// Raw value bytes as read; for a defined-length item they hold the whole item body.
        /// </summary>
        public byte[] value;
        public IList<DataElement> items;
        /// <summary>
        /// When true the element is a container: its children are in items and value is unused, and
        /// showValue, setValue and getSerialLen handle it apart from leaves.
        /// </summary>
        public bool haveItems;

        /// <summary>
        /// Returns null for containers and for leaves that have no value bytes yet; otherwise the
        /// bytes are decoded according to the VR.
        /// </summary>
        public string showValue()
        {
            if (this.haveItems)
                return null;
            else
            {
                if (value != null)
                    return Tags.VFdecoding(this.VR, value, bytOrder);
                else
                    return null;
            }
        }

        /// <summary>
        /// Does nothing for containers. A nonzero len fixes the encoded size, so the text is
        /// encoded to that length. With len 0, string VRs take the encoded length as their new len,
        /// while other VRs keep len at 0.
        /// </summary>
        public void setValue(string valStr)
        {
            if (this.haveItems)
                return;
            if (this.len != 0)
            {
                value = Tags.VFencoding(this.VR, valStr, this.bytOrder, this.len);
            }
            else
            {
                value = Tags.VFencoding(this.VR, valStr, this.bytOrder);
                if (VRs.IsStringValue(this.VR))
                {
                    this.len = (uint)value.Length;
                }
            }
        }

        /// <summary>
        /// Serializes into a temporary MemoryStream. GetBuffer can return an array longer than the
        /// data written, so only the first Length bytes are copied out.
        /// </summary>
        public byte[] serial()
        {
            MemoryStream tem = new MemoryStream();
            this.serial(this, tem);
            byte[] data = new byte[tem.Length];
            Array.Copy(tem.GetBuffer(), data, data.Length);
            tem.Close();
            return data;
        }

        /// <summary>
        /// Writes the element passed in, not this; children call it on themselves, so the tree is
        /// written depth first.
        /// </summary>
        public void serial(DataElement element, MemoryStream data_serial)
        {
            if (element.haveItems)
            {
                // Tag bytes go out as group low, group high, element low, element high, whatever
                // bytOrder is; for example 0x00100020 gives 10 00 20 00.
                data_serial.WriteByte((byte)((element._tag & 0x00ff0000) >> 16));
                data_serial.WriteByte((byte)((element._tag & 0xff000000) >> 24));
                data_serial.WriteByte((byte)(element._tag & 0x000000ff));
                data_serial.WriteByte((byte)((element._tag & 0x0000ff00) >> 8));
                // An explicit VR sequence carries its VR and two reserved bytes; items carry none.
                if (element.explicitVR && element.VR == Tags.DATA_TYPE_SQ)
                {
                    data_serial.WriteByte((byte)((element.VR & 0xff00) >> 8));
                    data_serial.WriteByte((byte)(element.VR & 0x00ff));
                    data_serial.WriteByte(0x00);
                    data_serial.WriteByte(0x00);
                }
                // Four 0xFF length bytes make the container's length undefined, so its end is
                // marked by a delimiter rather than a byte count.
                data_serial.WriteByte(0xff);
                data_serial.WriteByte(0xff);
                data_serial.WriteByte(0xff);
                data_serial.WriteByte(0xff);
                // Each child writes its own header, so nested containers produce nested
                // undefined-length blocks.
                foreach (DataElement subElement in element.items)
                    subElement.serial(subElement, data_serial);
                // Sequences close with the sequence delimiter tag and items with the item
                // delimiter tag; both are followed by the four zero length bytes below.
                if (element.VR == Tags.DATA_TYPE_SQ)
                {
                    data_serial.WriteByte(0xfe);
                    data_serial.WriteByte(0xff);
                    data_serial.WriteByte(0xdd);
                    data_serial.WriteByte(0xe0);
                }
                else
                {
                    data_serial.WriteByte(0xfe);
                    data_serial.WriteByte(0xff);
                    data_serial.WriteByte(0x0d);
                    data_serial.WriteByte(0xe0);
                }
                data_serial.WriteByte(0x00);
                data_serial.WriteByte(0x00);
                data_serial.WriteByte(0x00);
                data_serial.WriteByte(0x00);
            }
            else
            {
                // The buffer starts zero-filled and is sized by getSerialLen, so reserved bytes
                // and the pad byte after an odd-length value stay zero.
                byte[] _data = new byte[element.getSerialLen()];
                uint valLen = element.len;
                // Odd lengths are declared rounded up to even. For example, a 3-byte value is
                // declared as 4, and the fourth byte is the zero pad.
                if (valLen % 2 != 0)
                    valLen = valLen + 1;
                // A sequence that is written as a leaf is declared with undefined length.
                if (element.VR == Tags.DATA_TYPE_SQ)
                    valLen = 0xffffffff;
                _data[0] = (byte)((element._tag & 0x00ff0000) >> 16);
                _data[1] = (byte)((element._tag & 0xff000000) >> 24);
                _data[2] = (byte)(element._tag & 0x000000ff);
                _data[3] = (byte)((element._tag & 0x0000ff00) >> 8);
                if (element.explicitVR)
                {
                    // Bytes 4 and 5 hold the VR, first character first.
                    _data[4] = (byte)((element.VR & 0xff00) >> 8);
                    _data[5] = (byte)(element.VR & 0x00ff);
                    // Short-length VRs put a 2-byte length at bytes 6 and 7 and the value from
                    // byte 8. The other VRs use bytes 8 to 11 for the length and start the value
                    // at byte 12, matching the 12-byte header counted by getSerialLen.
                    if (VRs.IsLengthField16Bit(this.VR))
                    {
                        // Big-endian puts the high byte first: valLen 4 is written as 00 04
                        // big-endian and as 04 00 little-endian.
                        if (element.bytOrder == WarpedStream.byteOrder.bigEdition)
                        {
                            _data[6] = (byte)((valLen & 0x0000ff00) >> 8);
                            _data[7] = (byte)(valLen & 0x000000ff);
                        }
                        else
                        {
                            _data[6] = (byte)(valLen & 0x000000ff);
                            _data[7] = (byte)((valLen & 0x0000ff00) >> 8);
                        }
                        for (int i = 0; i < element.value.Length; i++)
                            _data[8 + i] = element.value[i];
                    }
                    else
                    {
                        // Bytes 6 and 7 are reserved and stay zero; the length follows them.
                        if (element.bytOrder == WarpedStream.byteOrder.bigEdition)
                        {
                            _data[8] = (byte)((valLen & 0xff000000) >> 24);
                            _data[9] = (byte)((valLen & 0x00ff0000) >> 16);
                            _data[10] = (byte)((valLen & 0x0000ff00) >> 8);
                            _data[11] = (byte)(valLen & 0x000000ff);
                        }
                        else
                        {
                            _data[8] = (byte)(valLen & 0x000000ff);
                            _data[9] = (byte)((valLen & 0x0000ff00) >> 8);
                            _data[10] = (byte)((valLen & 0x00ff0000) >> 16);
                            _data[11] = (byte)((valLen & 0xff000000) >> 24);
                        }
                        // A leaf with no value bytes raises an exception naming its tag.
                        if (element.value == null)
                            throw new Exception(String.Format("异常：tag{0} value未赋值 ", Tags.ToHexString(element.tag)));
                        for (int i = 0; i < element.value.Length; i++)
                            _data[12 + i] = element.value[i];
                    }
                }
                else
                {
                    // Implicit VR: there are no VR bytes, a 4-byte length sits at bytes 4 to 7,
                    // and the value starts at byte 8.
                    if (element.bytOrder == WarpedStream.byteOrder.bigEdition)
                    {
                        _data[4] = (byte)((valLen & 0xff000000) >> 24);
                        _data[5] = (byte)((valLen & 0x00ff0000) >> 16);
                        _data[6] = (byte)((valLen & 0x0000ff00) >> 8);
                        _data[7] = (byte)(valLen & 0x000000ff);
                    }
                    else
                    {
                        _data[4] = (byte)(valLen & 0x000000ff);
                        _data[5] = (byte)((valLen & 0x0000ff00) >> 8);
                        _data[6] = (byte)((valLen & 0x00ff0000) >> 16);
                        _data[7] = (byte)((valLen & 0xff000000) >> 24);
                    }
                    if (element.value == null)
                        throw new Exception(String.Format("异常：tag{0} value未赋值 ", Tags.ToHexString(element.tag)));
                    for (int i = 0; i < element.value.Length; i++)
                        _data[8 + i] = element.value[i];
                }
                data_serial.Write(_data, 0, _data.Length);
            }
        }

        /// <summary>
        /// Returns the total bytes serial writes for a leaf: header plus value, rounded up to even.
        /// Containers, and undefined-length sequences that have a value, return -1.
        /// </summary>
        public int getSerialLen()
        {
            int dataLen;
            int valLen;
            if (this.haveItems)
                return -1;
            dataLen = 0;
            valLen = 0;
            // Non-sequence elements are sized by their actual value bytes; otherwise the declared
            // len is used.
            if (this.VR != Tags.DATA_TYPE_SQ && this.value != null)
                valLen = value.Length;
            else if (this.VR == Tags.DATA_TYPE_SQ && this.value != null && this.len == 0xffffffff)
                return -1;
            else
                valLen = (int)len;
            if (explicitVR)
            {
                // These VRs take the long explicit header (tag, VR, two reserved bytes and a
                // 4-byte length); the rest take tag, VR and a 2-byte length. For example, an OB
                // element with 10 value bytes gives 12 + 10 = 22.
                if ((this.VR == Tags.DATA_TYPE_OB) ||
                    (this.VR == Tags.DATA_TYPE_OW) ||
                    (this.VR == Tags.DATA_TYPE_OF) ||
                    (this.VR == Tags.DATA_TYPE_UT) ||
                    (this.VR == Tags.DATA_TYPE_SQ) ||
                    (this.VR == Tags.DATA_TYPE_UN))
                    dataLen = 12 + valLen;
                else
                    dataLen = 8 + valLen;
            }
            else
            {
                // An implicit VR header is always the tag plus a 4-byte length.
                dataLen = 8 + valLen;
            }
            // For example, an 8-byte short header with a 3-byte value gives 11, rounded up to 12.
            if (dataLen % 2 != 0)
                dataLen++;
            return dataLen;
        }

        /// <summary>
        /// Returns the header size alone; readItem uses it to step back over a delimiter it has
        /// just read.
        /// </summary>
        public int getHeaderLen()
        {
            int dataLen = 0;
            if (explicitVR)
            {
                // Item and delimiter headers carry no VR, so they take 8 bytes even in explicit VR
                // mode.
                if (tag == Tags.ITEM_TAG || tag == Tags.ITEM_DELIMITATION_TAG_TAG || tag == Tags.SEQUENCE_END_TAG)
                    dataLen = 8;
                else if ((this.VR == Tags.DATA_TYPE_OB) ||
                        (this.VR == Tags.DATA_TYPE_OW) ||
                        (this.VR == Tags.DATA_TYPE_OF) ||
                        (this.VR == Tags.DATA_TYPE_UT) ||
                        (this.VR == Tags.DATA_TYPE_SQ) ||
                        (this.VR == Tags.DATA_TYPE_UN))
                    dataLen = 12 + dataLen;
                else
                    dataLen = 8 + dataLen;
            }
            else
            {
                dataLen = 8 + dataLen;
            }
            return dataLen;
        }
    }
}
