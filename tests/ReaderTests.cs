using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

// The reader opens IM-0001-0002.bin in the working directory and prints to the console, both
// shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DicomItemReader.Tests
{
    static class Sample
    {
        /// <summary>
        /// Reads the shipped sample as Program.Main does, from the folder that holds it.
        /// </summary>
        public static IDictionary<uint, DataElement> read(StringWriter output)
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            Console.SetOut(output);
            return new Reader().pdvDecoding();
        }

        /// <summary>
        /// Reads the given bytes as IM-0001-0002.bin from a folder of their own.
        /// </summary>
        public static IDictionary<uint, DataElement> read(byte[] data)
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllBytes(Path.Combine(folder, "IM-0001-0002.bin"), data);
            Directory.SetCurrentDirectory(folder);
            Console.SetOut(new StringWriter());
            return new Reader().pdvDecoding();
        }
    }

    public class ReaderTests
    {
        [Fact]
        public void ReadsTheSampleTree()
        {
            StringWriter output = new StringWriter();
            IDictionary<uint, DataElement> elements = Sample.read(output);

            Assert.Equal(new uint[] { 0x00080016, 0x00080060, 0x00081032, 0x00100010, 0x00100020, 0x00280010, 0x00280011, 0x7FE00010 },
                elements.Keys.ToArray());
            DataElement sequence = elements[0x00081032];
            Assert.True(sequence.haveItems);
            Assert.Equal(2, sequence.items.Count);
            Assert.All(sequence.items, item => Assert.Equal(Tags.ITEM_TAG, item.tag));
            Assert.Equal(new uint[] { 0x00080100, 0x00080102, 0x00080104, 0x00080121 }, sequence.items[0].items.Select(e => e.tag).ToArray());
            DataElement nested = sequence.items[0].items[3];
            Assert.Equal(new uint[] { 0x00080100, 0x00080102 }, nested.items.Single().items.Select(e => e.tag).ToArray());
            Assert.Equal(new uint[] { 0x00080100, 0x00080104 }, sequence.items[1].items.Select(e => e.tag).ToArray());
            Assert.Equal(new byte[] { 0x00, 0x7F, 0x80, 0xFF }, elements[0x7FE00010].value);

            string[] expected =
            {
                "00080016", "00080060", "00081032",
                "-FFFEE000", "--00080100", "--00080102", "--00080104", "--00080121",
                "---FFFEE000", "----00080100", "----00080102",
                "-FFFEE000", "--00080100", "--00080104",
                "00100010", "00100020", "00280010", "00280011", "7FE00010",
            };
            Assert.Equal(expected, output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void ShortFinalValueStillEndsTheRead()
        {
            // (0010,0010) PN announces 8 bytes, but only "Doe" follows.
            IDictionary<uint, DataElement> elements = Sample.read(
                new byte[] { 0x10, 0x00, 0x10, 0x00, (byte)'P', (byte)'N', 0x08, 0x00, (byte)'D', (byte)'o', (byte)'e' });

            Assert.Equal("Doe"u8.ToArray(), elements.Single().Value.value);
        }

        [Fact]
        public void ItemOfDefinedLengthKeepsItsBytes()
        {
            byte[] code = { 0x08, 0x00, 0x00, 0x01, (byte)'S', (byte)'H', 0x04, 0x00, (byte)'X', (byte)'R', (byte)'0', (byte)'1' };
            byte[] sequence = new byte[] { 0x08, 0x00, 0x32, 0x10, (byte)'S', (byte)'Q', 0x00, 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0xFE, 0xFF, 0x00, 0xE0, 0x0C, 0x00, 0x00, 0x00 }
                .Concat(code).Concat(new byte[] { 0xFE, 0xFF, 0xDD, 0xE0, 0x00, 0x00, 0x00, 0x00 }).ToArray();
            byte[] name = { 0x10, 0x00, 0x10, 0x00, (byte)'P', (byte)'N', 0x04, 0x00, (byte)'D', (byte)'o', (byte)'e', (byte)'^' };

            IDictionary<uint, DataElement> elements = Sample.read(sequence.Concat(name).ToArray());

            Assert.Equal(new uint[] { 0x00081032, 0x00100010 }, elements.Keys.ToArray());
            Assert.Equal(code, elements[0x00081032].items.Single().value);
            Assert.Equal(sequence, elements[0x00081032].serial());
        }
    }
}
