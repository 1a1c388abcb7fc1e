/*
 * Builds a minimal JPEG in memory and checks that ReadHeaders returns the frame's height, width
 * and component count, followed by the entries of both quantization tables held in a single DQT
 * segment.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace JPEGEnhancer.Tests
{
    public class JPEGReaderTests
    {
        [Fact]
        public void ReadHeadersPutsTheFrameFirstThenEveryTableOfASegmentInFileOrder()
        {
            var oneByteTable = Enumerable.Range(1, 64).Select(i => (byte) i);
            var twoByteTable = Enumerable.Range(1, 64).SelectMany(i => new[] {(byte) 1, (byte) i});
            // The DQT length 196 is its own two bytes, plus 65 bytes for the one-byte table
            // (header 0x00), plus 129 bytes for the two-byte table (header 0x11).
            var jpeg = new byte[] {0xFF, 0xD8, 0xFF, 0xDB, 0x00, 2 + 65 + 129, 0x00}
                .Concat(oneByteTable).Concat(new byte[] {0x11}).Concat(twoByteTable)
                // A fill byte, then a progressive frame: precision 8, height 300, width 2, 3 components.
                .Concat(new byte[] {0xFF, 0xFF, 0xC2, 0x00, 0x08, 8, 0x01, 0x2C, 0x00, 0x02, 3})
                .Concat(new byte[] {0xFF, 0xDA, 0x00, 0x02}).ToArray();
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg");
            File.WriteAllBytes(path, jpeg);

            short[] headers = JPEGReader.ReadHeaders(path);

            // Each two-byte entry is stored as 1 then i, so it reads back as 256 + i.
            var expected = new short[] {300, 2, 3}
                .Concat(Enumerable.Range(1, 64).Select(i => (short) i))
                .Concat(Enumerable.Range(1, 64).Select(i => (short) (256 + i)));
            Assert.Equal(expected, headers);
        }
    }
}
