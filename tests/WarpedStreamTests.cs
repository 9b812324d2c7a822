using System.IO;
using Xunit;

namespace DicomItemReader.Tests
{
    public class WarpedStreamTests
    {
        [Fact]
        public void ReadsBackWhatItWroteInTheChosenByteOrder()
        {
            MemoryStream data = new MemoryStream();
            WarpedStream stream = new WarpedStream(data, WarpedStream.byteOrder.bigEdition);
            stream.writeUshort(0x0102);
            stream.writeInt(-2);
            stream.writeDouble(1.5);
            stream.writeString("AB", 4);
            stream.writeBytes(new byte[] { 0x10, 0x00, 0x20, 0x00 });
            Assert.Equal(new byte[] { 0x01, 0x02, 0xFF, 0xFF, 0xFF, 0xFE }, data.ToArray()[..6]);

            stream.resetPostion();
            Assert.Equal(0x0102, stream.readUshort());
            Assert.Equal(-2, stream.readInt());
            Assert.Equal(1.5, stream.readDouble());
            Assert.Equal("AB", stream.readString(4));
            Assert.Equal(0x00100020u, stream.readTag());
        }
    }
}
