/*
 * Wraps a network, memory or file stream with a BinaryReader and a BinaryWriter, and reads or
 * writes numbers in a chosen byte order. Each numeric method converts through BitConverter and
 * reverses the bytes when the order is big-endian, so on a little-endian host both orders come out
 * right. Tags use their own fixed byte layout whatever the order is. Reads add to a private
 * counter, but getPostion reports the underlying stream's position instead.
 */
using System;
using System.Text;
using System.IO;
using System.Net.Sockets;


namespace DicomItemReader
{
    class WarpedStream
    {
        public enum byteOrder { littleEdition, bigEdition };
        private BinaryReader br;
        private BinaryWriter bw;

        /// <summary>
        /// Counts bytes consumed by the read methods; writes and seek leave it unchanged, and
        /// getPostion does not return it.
        /// </summary>
        private int postion = 0;
        /// <summary>
        /// Constructors without an order argument keep big-endian.
        /// </summary>
        public byteOrder byteorder = byteOrder.bigEdition;
        //定制构造
        public WarpedStream(NetworkStream _stream)
        {            
            br = new BinaryReader(_stream);
            bw = new BinaryWriter(_stream);
            postion = 0; 
        }

        public WarpedStream(NetworkStream _stream, byteOrder _order)
        {
            byteorder = _order;
            br = new BinaryReader(_stream);
            bw = new BinaryWriter(_stream);
            postion = 0;
        }

        public WarpedStream(MemoryStream _stream)
        {            
            br = new BinaryReader(_stream);
            bw = new BinaryWriter(_stream);
            postion = 0; 
        }

        public WarpedStream(MemoryStream _stream, byteOrder _order)
        {
            br = new BinaryReader(_stream);
            bw = new BinaryWriter(_stream);
            byteorder = _order;
            postion = 0;
        }

        public WarpedStream(FileStream _stream, byteOrder _order)
        {            
            br = new BinaryReader(_stream);
            bw = new BinaryWriter(_stream);
            byteorder = _order;
            postion = 0;
        }

        /// <summary>
        /// Seeks the underlying stream directly and throws if it cannot seek; readItem uses this to
        /// step back over delimiters.
        /// </summary>
        public long seek(long offset, SeekOrigin origin)
        {
            if (br.BaseStream.CanSeek)
            {
                return br.BaseStream.Seek(offset, origin);
            }
            else
                throw new Exception("当前数据流的类型不支持查找");
        }

        /// <summary>
        /// Non-seekable streams are left untouched, with no error.
        /// </summary>
        public void resetPostion()
        {
            if (br.BaseStream.CanSeek)
            {
                br.BaseStream.Seek(0, SeekOrigin.Begin);
                postion = 0;
            }
        }


        /// <summary>
        /// Returns 0 for non-seekable streams instead of the read counter.
        /// </summary>
        public long getPostion()
        {
            if (br.BaseStream.CanSeek)
            {
                return br.BaseStream.Position;
            }
            return 0;
        }

        /// <summary>
        /// Closing the BinaryReader also closes the underlying stream.
        /// </summary>
        public void close()
        {
            br.Close();
            bw.Close();
        }
        //跳过若干字节
        public void skip(int count)
        {
            // Reads and discards the bytes rather than seeking, so skipping also works on
            // non-seekable streams.
            br.ReadBytes(count);
            postion = postion + count;
        }

        public void skip_write(int count)
        {
            // Writes count zero bytes.
            byte[] skip = new byte[count];
            writeBytes(skip);
        }

        //读取16无符号整型
        public ushort readUshort()
        {
            // BitConverter uses the host's order, so reversing first makes big-endian input decode
            // correctly: bytes 01 02 read big-endian give 0x0102.
            byte[] readbytes = br.ReadBytes(2);
            postion += 2;
            if (byteorder == byteOrder.bigEdition)
                Array.Reverse(readbytes);
            return BitConverter.ToUInt16(readbytes, 0);
        }

        //写入16无符号整型
        public void writeUshort(ushort val)
        {
            // The 2 bytes are reversed for big-endian, the inverse of readUshort; the other write
            // methods follow the same pattern with their own widths.
            byte[] writebytes = BitConverter.GetBytes(val);
            if (byteorder == byteOrder.bigEdition)
                Array.Reverse(writebytes, 0, 2);
            bw.Write(writebytes, 0, 2);
        }

        //读取16整型
        public short readShort()
        {
            byte[] readbytes = br.ReadBytes(2);
            postion += 2;
            if (byteorder == byteOrder.bigEdition)
                Array.Reverse(readbytes);
            return BitConverter.ToInt16(readbytes, 0);
        }

        //写入16整型
        public void writeShort(short val)
        {
            byte[] writebytes = BitConverter.GetBytes(val);
            if (byteorder == byteOrder.bigEdition)
                Array.Reverse(writebytes, 0, 2);
            bw.Write(writebytes, 0, 2);
        }

        //读取32无符号整型
        public uint readUint()
        {
            byte[] readbytes = br.ReadBytes(4);
            postion += 4;
            if (byteorder == byteOrder.bigEdition)
                Array.Reverse(readbytes);
            return BitConverter.ToUInt32(readbytes, 0);
        }

        //写入32无符号整型
        public void writeUint(uint val)
        {
            byte[] writebytes = BitConverter.GetBytes(val);
            if (byteorder == byteOrder.bigEdition)
                Array.Reverse(writebytes, 0, 4);
            bw.Write(writebytes, 0, 4);
        }

        //读取32整型
        public int readInt()
        {
            byte[] readbytes = br.ReadBytes(4);
            postion += 4;
            if (byteorder == byteOrder.bigEdition)
                Array.Reverse(readbytes);
            return BitConverter.ToInt32(readbytes, 0);
        }

        //写入32 整型
        public void writeInt(int val)
        {
            byte[] writebytes = BitConverter.GetBytes(val);
            if (byteorder == byteOrder.bigEdition)
                Array.Reverse(writebytes, 0, 4);
            bw.Write(writebytes, 0, 4);
        }

        //读取32位浮点型
        public float readSingle()
        {
            byte[] readbytes = br.ReadBytes(4);
            postion += 4;
            if (byteorder == byteOrder.bigEdition)
                Array.Reverse(readbytes);
            return BitConverter.ToSingle(readbytes, 0);
        }

        //写入32位浮点型
        public void writeSingle(float val)
        {
            byte[] writebytes = BitConverter.GetBytes(val);
            if (byteorder == byteOrder.bigEdition)
                Array.Reverse(writebytes, 0, 4);
            bw.Write(writebytes, 0, 4);
        }

        //读取64位浮点型
        public double readDouble()
        {
            byte[] readbytes = br.ReadBytes(8);
            postion += 8;
            if (byteorder == byteOrder.bigEdition)
                Array.Reverse(readbytes);
            return BitConverter.ToDouble(readbytes, 0);
        }

        //写入64位浮点型
        public void writeDouble(double val)
        {
            byte[] writebytes = BitConverter.GetBytes(val);
            if (byteorder == byteOrder.bigEdition)
                Array.Reverse(writebytes, 0, 8);
            bw.Write(writebytes, 0, 8);
        }

        //读取8位无符号整型
        public byte readByte()
        {
            byte b = br.ReadByte();
            postion++;
            return b;
        }

        //写入8位无符号整型
        public void writeByte(byte val)
        {
            bw.Write(val);
        }

        //读取一段字节
        public byte[] readBytes(int count)
        {
            // The request is clamped to what remains, so a length past the end returns a shorter
            // array.
            count = limitToAvailable(count);
            byte[] b = br.ReadBytes(count);
            postion += count;
            return b;
        }

        //写一段字节
        public void writeBytes(byte[] val)
        {
            bw.Write(val, 0, val.Length);
        }

        public void writeBytes(byte[] val, int offset, int length)
        {
            bw.Write(val, offset, length);
        }

        //读取字符串
        public string readString(int count)
        {
            // Returns an empty string for a non-positive count. ISO-8859-1 maps every byte to one
            // character, and NUL padding is removed from the result.
            if (count <= 0)
                return "";
            count = limitToAvailable(count);
            // ReadBytes keeps reading until count bytes or the end, so a network stream that
            // delivers the string in pieces still gives all of it.
            byte[] readbytes = br.ReadBytes(count);
            int readlen = readbytes.Length;

            postion += readlen;
            return Encoding.GetEncoding("ISO-8859-1").GetString(readbytes, 0, readlen).Replace("\0", "");
        }
        /// <summary>
        /// Clamps count to the bytes left in a seekable stream: with length 100 and position 96, a
        /// request for 10 becomes 4. Non-seekable streams and non-positive counts are returned
        /// unchanged.
        /// </summary>
        private int limitToAvailable(int count)
        {
            if (count > 0 && br.BaseStream.CanSeek)
            {
                long remaining = br.BaseStream.Length - br.BaseStream.Position;
                if (count > remaining)
                    count = (int)Math.Max(remaining, 0);
            }
            return count;
        }

        //读取tag 
        public uint readTag()
        {
            // Reorders the bytes so the first two become the high 16 bits and the next two the low
            // 16 bits, each read little-endian whatever byteorder is; on a little-endian host, 10
            // 00 20 00 gives 0x00100020.
            byte[] readbytes = br.ReadBytes(4);
            Array.Reverse(readbytes, 0, 2);
            Array.Reverse(readbytes, 2, 2);
            Array.Reverse(readbytes);
            postion += 4;
            return BitConverter.ToUInt32(readbytes, 0);
        }

        //写入tag 
        public void writeTag(uint tag)
        {
            // The inverse of readTag. For example, 0x00100020 is written as 10 00 20 00.
            byte[] writebytes = BitConverter.GetBytes(tag);
            Array.Reverse(writebytes);
            Array.Reverse(writebytes, 0, 2);
            Array.Reverse(writebytes, 2, 2);
            writeBytes(writebytes);
        }

        /// <summary>
        /// With length 0 the whole encoded string is written; otherwise exactly length bytes are
        /// written, cut short or padded with zeros. For example, a two-character string with length
        /// 4 writes two bytes of text and two zeros.
        /// </summary>
        public void writeString(string str, int length)
        {
            if (length == 0)
                writeBytes(Encoding.GetEncoding("ISO-8859-1").GetBytes(str));
            else
            {
                byte[] strByte = new byte[length];
                byte[] strByte2 = Encoding.GetEncoding("ISO-8859-1").GetBytes(str);
                for (int i = 0; i < strByte.Length; i++)
                {
                    if (i + 1 > strByte2.Length)
                        strByte[i] = 0;
                    else
                    {
                        strByte[i] = strByte2[i];
                    }
                }
                bw.Write(strByte, 0, length); //不够长度继续补0
            }
        }
    }
}
