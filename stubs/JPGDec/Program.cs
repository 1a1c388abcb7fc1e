// Stand-in for the author's JPGDec.exe coefficient decoder, which can't be had. It reads the
// quantized DCT coefficients with LibJpeg.NET.
using System.IO;
using BitMiracle.LibJpeg.Classic;

namespace JPGDec
{
    class Program
    {
        private const int BlockSize = 8;

        /// <summary>
        /// LibJpeg.NET keeps a block's coefficients in natural order; entry k is the position of
        /// the k-th coefficient in zigzag order.
        /// </summary>
        private static readonly int[] ZigzagToNatural =
        {
            0, 1, 8, 16, 9, 2, 3, 10, 17, 24, 32, 25, 18, 11, 4, 5,
            12, 19, 26, 33, 40, 48, 41, 34, 27, 20, 13, 6, 7, 14, 21, 28,
            35, 42, 49, 56, 57, 50, 43, 36, 29, 22, 15, 23, 30, 37, 44, 51,
            58, 59, 52, 45, 38, 31, 39, 46, 53, 60, 61, 54, 47, 55, 62, 63
        };

        /// <summary>
        /// JPGDec.exe &lt;jpeg&gt; [more arguments, ignored] writes into the working directory the
        /// file DC (each block's DC coefficient) and the file AC (each block's 63 AC coefficients
        /// in zigzag order), little-endian Int16, component after component, blocks in row order.
        /// </summary>
        static void Main(string[] args)
        {
            var decompressor = new jpeg_decompress_struct();
            using (FileStream jpeg = new FileStream(args[0], FileMode.Open))
            using (BinaryWriter dc = new BinaryWriter(new FileStream("DC", FileMode.Create)))
            using (BinaryWriter ac = new BinaryWriter(new FileStream("AC", FileMode.Create)))
            {
                decompressor.jpeg_stdio_src(jpeg);
                decompressor.jpeg_read_header(true);
                jvirt_array<JBLOCK>[] coefficients = decompressor.jpeg_read_coefficients();

                int blockRowHeight = decompressor.Max_v_samp_factor * BlockSize;
                for (int c = 0; c < decompressor.Num_components; c++)
                {
                    jpeg_component_info component = decompressor.Comp_info[c];
                    // The component's height in blocks, rounded up, as LibJpeg.NET works it out.
                    int heightInBlocks = (decompressor.Image_height * component.V_samp_factor + blockRowHeight - 1) / blockRowHeight;

                    foreach (JBLOCK[] row in coefficients[c].Access(0, heightInBlocks))
                    {
                        for (int x = 0; x < component.Width_in_blocks; x++)
                        {
                            dc.Write(row[x][0]);
                            for (int k = 1; k < 64; k++)
                            {
                                ac.Write(row[x][ZigzagToNatural[k]]);
                            }
                        }
                    }
                }
                decompressor.jpeg_finish_decompress();
            }
        }
    }
}
