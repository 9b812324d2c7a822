/*
 * Parses a file of data elements into DataElement structs and prints their tag tree. pdvDecoding
 * loops over top-level elements, calling readItemHeader for each header and then readItem for the
 * body. readItem reads either the value bytes or, for undefined-length sequences and items, the
 * children, recursing until a delimiter. Byte order and explicit VR mode are fixed per Reader and
 * copied onto every element, and level carries the indentation depth through showItem's recursion.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DicomItemReader
{
    class Reader
    {
        /// <summary>
        /// Copied onto each element read; the stream is created with the same order, so numbers and
        /// element metadata agree.
        /// </summary>
        private WarpedStream.byteOrder bytOrder = WarpedStream.byteOrder.littleEdition;
        /// <summary>
        /// Chooses between reading the VR from the stream and looking it up from the tag.
        /// </summary>
        private bool ExplicitVR = true;
        /// <summary>
        /// Nesting depth that showItem prints as dashes; it returns to 0 after each top-level call.
        /// </summary>
        private int level = 0;

        public IDictionary<uint, DataElement> pdvDecoding()
        {
            using FileStream fs = new FileStream("IM-0001-0002.bin", FileMode.Open);
            WarpedStream pdv_stream = new WarpedStream(fs, bytOrder);
            IDictionary<uint, DataElement> elements = new Dictionary<uint, DataElement>();
            // Reads until the stream position reaches the file length.
            while (pdv_stream.getPostion() < fs.Length)
            {
                DataElement dataElement;
                dataElement = readItemHeader(pdv_stream);
                readItem(ref dataElement, pdv_stream);
                // Dictionary.Add throws on a repeated key, so each top-level tag must occur only
                // once in the file.
                elements.Add(dataElement.tag, dataElement);
                showItem(dataElement);
            }
            pdv_stream.close();
            return elements;
        }

        /// <summary>
        /// Prints one dash per nesting level and then the tag, recursing into children with level
        /// raised by one. For example, an item inside a sequence prints with one dash, and that
        /// item's children print with two.
        /// </summary>
        public void showItem(DataElement element)
        {
            for (int i = 0; i < level; i++)
                Console.Write("-");
            if (element.haveItems)
            {
                level++;
                Console.WriteLine(Tags.ToHexString(element.tag));
                foreach (DataElement subItem in element.items)
                {
                    showItem(subItem);
                }
                level--;
            }
            else
            {
                Console.WriteLine(Tags.ToHexString(element.tag));
            }
        }

        public void readItem(ref DataElement item, WarpedStream pdv_stream)
        {
            // Only undefined-length sequences and items become containers; a defined-length
            // sequence is read as raw bytes.
            if ((item.VR == Tags.DATA_TYPE_SQ && item.len == 0xFFFFFFFF) || (item.tag == Tags.ITEM_TAG && item.len == 0xFFFFFFFF))
            {
                item.haveItems = true;
                item.items = new List<DataElement>();
                while (true)
                {
                    DataElement subItem = readItemHeader(pdv_stream);

                    if ((subItem.tag == Tags.SEQUENCE_END_TAG)
                        || (subItem.tag == Tags.ITEM_DELIMITATION_TAG_TAG))
                    {
                        // The delimiter header is rewound so the stream stands on it again. It is
                        // skipped after the loop, which leaves the stream just past it and keeps
                        // it out of items.
                        pdv_stream.seek(-(subItem.getHeaderLen()), SeekOrigin.Current);
                        break;
                    }

                    // Nested undefined-length containers recurse; every other child, including a
                    // defined-length item, keeps its raw bytes.
                    if ((subItem.VR == Tags.DATA_TYPE_SQ && subItem.len == 0xFFFFFFFF) || (subItem.tag == Tags.ITEM_TAG && subItem.len == 0xFFFFFFFF))
                    {
                        readItem(ref subItem, pdv_stream);
                        item.items.Add(subItem);
                    }
                    else
                    {
                        // readBytes shortens the read at end of stream, so a truncated value comes
                        // back shorter than len.
                        subItem.value = pdv_stream.readBytes((int)subItem.len);
                        item.items.Add(subItem);
                    }
                }
                // Both container kinds end with an 8-byte delimiter: 4 tag bytes and 4 length
                // bytes.
                if (item.VR == Tags.DATA_TYPE_SQ && item.len == 0xFFFFFFFF)
                {
                    pdv_stream.skip(8);
                }
                else if (item.tag == Tags.ITEM_TAG && item.len == 0xFFFFFFFF)
                {
                    pdv_stream.skip(8);
                }
            }
            else
            {
                item.value = pdv_stream.readBytes((int)item.len);
            }
        }

        /// <summary>
        /// Reads the tag, then the VR and length in the layout that tag and mode require, leaving
        /// the stream at the start of the value.
        /// </summary>
        public DataElement readItemHeader(WarpedStream pdv_stream)
        {
            DataElement dataElement;
            ushort VR;

            dataElement = new DataElement();
            dataElement.bytOrder = bytOrder;
            dataElement.tag = pdv_stream.readTag();
            if (dataElement.tag == Tags.ITEM_TAG)
            {
                // Item headers carry no VR. An item of defined length keeps its bytes as its value.
                dataElement.len = pdv_stream.readUint();
                return dataElement;
            }
            else if (dataElement.tag == Tags.ITEM_DELIMITATION_TAG_TAG || dataElement.tag == Tags.SEQUENCE_END_TAG)
            {
                // A delimiter's 4-byte length is skipped, and len is set to 0 so no value bytes
                // are read for it.
                dataElement.len = 0x00000000;
                pdv_stream.skip(4);
                return dataElement;
            }

            dataElement.explicitVR = ExplicitVR;
            if (ExplicitVR)
            {
                // 读取VR
                byte[] dataArr = pdv_stream.readBytes(2);
                // Reversing before the little-endian conversion puts the first VR character in the
                // high byte, the same layout serial writes back.
                Array.Reverse(dataArr);
                VR = BitConverter.ToUInt16(dataArr, 0);
                dataElement.VR = VR;
                // 根据VR，如果是这种：OB，OW，OF，UT，SQ，UN，则读取2字节填充位，再读取4字节长度，或者直接读取2字节长度。
                if (VR == Tags.DATA_TYPE_OB || VR == Tags.DATA_TYPE_OW || VR == Tags.DATA_TYPE_OF || VR == Tags.DATA_TYPE_UT || VR == Tags.DATA_TYPE_SQ || VR == Tags.DATA_TYPE_UN)
                {
                    pdv_stream.skip(2); // 跳过
                    dataElement.len = pdv_stream.readUint();
                }
                else
                {
                    dataElement.len = pdv_stream.readUshort();
                }
            }
            else
            {
                // Implicit VR: the VR comes from the tag lookup, and the length is always read as
                // 4 bytes in the stream's byte order.
                VR = VRs.GetVR(dataElement.tag);
                dataElement.VR = VR;
                if (dataElement.tag == Tags.ITEM_TAG)
                    dataElement.len = 0xFFFFFFFF;
                else if (dataElement.tag == Tags.ITEM_DELIMITATION_TAG_TAG || dataElement.tag == Tags.SEQUENCE_END_TAG)
                    dataElement.len = 0x00000000;
                else
                    dataElement.len = pdv_stream.readUint();
            }
            return dataElement;
        }
    }
}
