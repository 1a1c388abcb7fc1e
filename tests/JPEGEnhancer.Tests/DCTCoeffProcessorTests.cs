using System;
using System.IO;
using Xunit;

namespace JPEGEnhancer.Tests
{
    /// <summary>
    /// The processor's files are relative to the working directory, so each test runs in a fresh
    /// one.
    /// </summary>
    public class DCTCoeffProcessorTests : IDisposable
    {
        private readonly string _previousDirectory = Directory.GetCurrentDirectory();

        public DCTCoeffProcessorTests()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(folder, "out"));
            Directory.SetCurrentDirectory(folder);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(_previousDirectory);
        }

        [Fact]
        public void CodesTheFirstDCPlainThenPreviousMinusCurrent()
        {
            // Sizes and bits: -3 plain (2, "00"), diff 0 (0, none), diff -5 (3, "010"), diff 3 (2, "11").
            byte[] container = Encode(new short[] {-3, -3, 2, -1}, new short[63]);

            Assert.Equal(new byte[] {2, 0, 3, 2}, File.ReadAllBytes(JPEGWriter.FileWithBitSizeDC));
            // Seven payload bits, then "0001011" padded with one zero bit; the AC part is empty.
            Assert.Equal(new byte[] {7, 0, 0, 0, 0x16, 0, 0, 0, 0}, container);
        }

        [Fact]
        public void CodesACRunAndSizePairsWithEOBOnlyAfterTrailingZeros()
        {
            var ac = new short[126];
            ac[2] = 5;
            ac[3] = -2;
            ac[63 + 62] = 1;

            byte[] container = Encode(new short[] {0}, ac);

            Assert.Equal(new byte[] {2, 3, 0, 2, 0xFF, 62, 1}, File.ReadAllBytes(JPEGWriter.FileWithRunAndLevelBitSizeAC));
            // The DC part holds no bits; the AC part six, "101" "01" "1", padded.
            Assert.Equal(new byte[] {0, 0, 0, 0, 6, 0, 0, 0, 0xAC}, container);
        }

        /// <summary>
        /// Runs the steps in Program.JustRunEncoder's order, without headers, on the given
        /// coefficients. The entropy coder's outputs are written here empty, so the container holds
        /// each part's payload bit count and value bits alone.
        /// </summary>
        private static byte[] Encode(short[] dc, short[] ac)
        {
            WriteShorts("DC", dc);
            WriteShorts("AC", ac);
            using (var processor = new DCTCoeffProcessor("test.jpg", "out"))
            {
                processor.ReadDCAndACFromJPEG();
                processor.WriteBitSizeOfDiffAndBinOfDCToMs();
                processor.EncodeDataForEntropyToFile(JPEGWriter.FileWithBitSizeDC);
                File.WriteAllBytes(JPEGWriter.FileWithBitSizeDCZipped, new byte[0]);
                processor.ReadEncodedDataFromFileToMs(JPEGWriter.FileWithBitSizeDCZipped);
                processor.FormDCInfoToOutputMS();

                processor.WriteRunAndLevelBitSizeToMs();
                processor.EncodeDataForEntropyToFile(JPEGWriter.FileWithRunAndLevelBitSizeAC);
                File.WriteAllBytes(JPEGWriter.FileWithRunAndLevelBitSizeACZipped, new byte[0]);
                processor.ReadEncodedDataFromFileToMs(JPEGWriter.FileWithRunAndLevelBitSizeACZipped);
                processor.FormACInfoToOutputMS();

                processor.MergeOutputDCWithAC();
                processor.WriteMergedDCAndACToFile();
            }
            return File.ReadAllBytes("out\\testEnhancedJPG.patoka");
        }

        private static void WriteShorts(string fileName, short[] values)
        {
            using (var writer = new BinaryWriter(new FileStream(fileName, FileMode.Create)))
            {
                foreach (var value in values)
                {
                    writer.Write(value);
                }
            }
        }
    }
}
