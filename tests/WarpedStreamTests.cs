using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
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
            stream.writeTag(0x00100020);
            Assert.Equal(new byte[] { 0x01, 0x02, 0xFF, 0xFF, 0xFF, 0xFE }, data.ToArray()[..6]);
            Assert.Equal(new byte[] { 0x10, 0x00, 0x20, 0x00 }, data.ToArray()[^4..]);

            stream.resetPostion();
            Assert.Equal(0x0102, stream.readUshort());
            Assert.Equal(-2, stream.readInt());
            Assert.Equal(1.5, stream.readDouble());
            Assert.Equal("AB", stream.readString(4));
            Assert.Equal(0x00100020u, stream.readTag());
        }

        [Fact]
        public void ReadsAStringThatArrivesInPieces()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using TcpClient client = new TcpClient();
            client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            using TcpClient server = listener.AcceptTcpClient();
            WarpedStream sender = new WarpedStream(server.GetStream());
            sender.writeString("AB", 0);
            Task rest = Task.Run(() => { Thread.Sleep(200); sender.writeString("CD", 0); });

            Assert.Equal("ABCD", new WarpedStream(client.GetStream()).readString(4));
            rest.Wait();
            listener.Stop();
        }
    }
}
