using System.Collections.Generic;
using System.IO;

namespace JPEGEnhancer
{
    class JPEGReader
    {
        private const string JPGDecExe = "JPGDec.exe";

        private const byte MarkerPrefix = 0xFF;
        private const byte SOF0 = 0xC0;
        private const byte SOF1 = 0xC1;
        private const byte SOF2 = 0xC2;
        private const byte DQT = 0xDB;
        private const byte SOS = 0xDA;

        private readonly string _jpgName;

        public JPEGReader(string jpgName)
        {
            _jpgName = jpgName;
        }

        /// <summary>
        /// The decoder writes the coefficient files DC and AC into the working directory.
        /// </summary>
        public void LaunchJPGDecExe()
        {
            ExternalExeHelper.LaunchExecutableFile(JPGDecExe, new []{_jpgName});
        }

        /// <summary>
        /// Copies the whole file into ms and rewinds ms, because its readers start at the current
        /// position.
        /// </summary>
        public static void ReadFileToMSBy2Bytes(string fileName, MemoryStream ms)
        {
            ReadFileToMSBy1Byte(fileName, ms);
        }

        public static void ReadFileToMSBy1Byte(string fileName, MemoryStream ms)
        {
            byte[] bytes = File.ReadAllBytes(fileName);
            ms.Write(bytes, 0, bytes.Length);
            ms.Position = 0;
        }

        public static void CleanUpTempFiles(string fileName)
        {
            File.Delete(fileName);
        }

        /// <summary>
        /// Reads the marker segments up to the start of scan. Returns the height, width and number
        /// of components from the frame header, then the 64 entries of each quantization table in
        /// the order that the file holds them.
        /// </summary>
        public static short[] ReadHeaders(string jpgPath)
        {
            var frame = new List<short>();
            var tables = new List<short>();
            using (BinaryReader reader = new BinaryReader(new FileStream(jpgPath, FileMode.Open)))
            {
                // Skips the start of image marker.
                reader.ReadBytes(2);
                while (true)
                {
                    byte marker = reader.ReadByte();
                    // A marker may be preceded by any number of 0xFF fill bytes.
                    while (marker == MarkerPrefix)
                    {
                        marker = reader.ReadByte();
                    }
                    if (marker == SOS)
                    {
                        break;
                    }

                    int length = reader.ReadByte() << 8 | reader.ReadByte();
                    byte[] segment = reader.ReadBytes(length - 2);
                    if (marker == SOF0 || marker == SOF1 || marker == SOF2)
                    {
                        // Sample precision, then height, width and number of components.
                        frame.Add((short) (segment[1] << 8 | segment[2]));
                        frame.Add((short) (segment[3] << 8 | segment[4]));
                        frame.Add(segment[5]);
                    }
                    else if (marker == DQT)
                    {
                        ReadQuantizationTables(segment, tables);
                    }
                }
            }
            frame.AddRange(tables);
            return frame.ToArray();
        }

        /// <summary>
        /// A segment may hold several tables. The high half of a table's first byte is 0 when its
        /// entries take one byte and 1 when they take two.
        /// </summary>
        private static void ReadQuantizationTables(byte[] segment, List<short> tables)
        {
            int position = 0;
            while (position < segment.Length)
            {
                int entrySize = (segment[position] >> 4) + 1;
                position++;
                for (int i = 0; i < 64; i++)
                {
                    short entry = segment[position];
                    if (entrySize == 2)
                    {
                        entry = (short) (entry << 8 | segment[position + 1]);
                    }
                    tables.Add(entry);
                    position += entrySize;
                }
            }
        }
    }
}
