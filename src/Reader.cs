/*
 * Turns files of 16-bit DC and AC coefficients into bit-size symbols for the external encoder and
 * raw bits for bit writers. For each nonzero value, its binary length goes to a byte file. Its
 * magnitude bits and a sign bit go to a PPMAEncoder.ByteStreamWriter. AC values are taken in
 * blocks of 63 and each length is paired with the count of zeros before it. DC values are first
 * turned into differences between neighbours. The constructor opens all outputs, and the encode
 * steps close the size files before passing their names to Program.LaunchPPMAEncoder.
 */
using System;
using System.IO;

namespace JPEGEnhancer
{
    class Reader
    {
        /// <summary>
        /// Relative path two directories above the working directory; inputFile joins it with
        /// ConcreteFile for ReadBlocksFromJpg.
        /// </summary>
        const string InputFilesPath = "..\\..\\InputFiles\\";
        private const string ConcreteFile = "DCACairplane30";
        private const string DCFIle = "DCAir30";
        private const string ACFIle = "ACAir30";
        /// <summary>
        /// These three streams are set inside using blocks by the read methods, so each one is
        /// disposed when its method returns.
        /// </summary>
        private MemoryStream _DCstream;
        private MemoryStream _DCDiffstream;
        private MemoryStream _ACstream;
        /// <summary>
        /// One byte per DC difference giving its bit length; EncodeDCFromFile closes it before the
        /// encoder reads the file.
        /// </summary>
        private FileStream _fileDCBitSizeForEncoding;
        /// <summary>
        /// Receives two bytes, zero run and then bit length, for every nonzero AC coefficient.
        /// </summary>
        private FileStream _runLevelBitSizeForEncoding;
        /// <summary>
        /// For each nonzero AC coefficient, gets its magnitude bits with the most significant
        /// first, then one sign bit (1 means negative).
        /// </summary>
        private PPMAEncoder.ByteStreamWriter _levelsAndSignsBitStream;
        private PPMAEncoder.ByteStreamWriter _DCDiffBitStream;

        private MemoryStream _memoryStreamForLevelsAndSigns;
        private MemoryStream _msForDCDiff;

        private const string RunLevelBitSizeForEncoding = "RunLevelBitSizeForEncoding";
        private const string LevelsAndSigns = "LevelsAndSigns";
        private const string LevelsAndSignsZipped = "LevelsAndSignsZipped";
        private const string DCBitSizeForEncoding = "DCBitSizeForEncoding";


        private string inputFile = $"{InputFilesPath}{ConcreteFile}";
        private string inputDCFile = $"{InputFilesPath}{DCFIle}";
        private string inputACFile = $"{InputFilesPath}{ACFIle}";
        string binDC = "DC";
        string binAC = "AC";
        /// <summary>
        /// Running maxima of absolute values; the raw read methods update them and they are printed
        /// to the console.
        /// </summary>
        short _dDCAbsmax = 0;
        short _dACAbsmax = 0;
        short _maxRun = 0;
        short _nextAfterMaxRun = 0;
        int _countOf63ZeroInLine = 0;
        readonly string RunLevelBitSizeZipped = "RunLevelBitSizeForEncodingZipped";

        /// <summary>
        /// Previous DC value; the first two bytes of the DC file set it before any difference is
        /// taken.
        /// </summary>
        short _prevDC = 0;

        /// <summary>
        /// Deleting and then creating the files means each Reader starts with empty size files.
        /// Their handles stay open until an encode step or Close.
        /// </summary>
        public Reader()
        {
            if (File.Exists(RunLevelBitSizeForEncoding))
            {
                File.Delete(RunLevelBitSizeForEncoding);
            }
            if (File.Exists(LevelsAndSigns))
            {
                File.Delete(LevelsAndSigns);
            }
            if (File.Exists(DCBitSizeForEncoding))
            {
                File.Delete(DCBitSizeForEncoding);
            }


            _runLevelBitSizeForEncoding = new FileStream(RunLevelBitSizeForEncoding, FileMode.Create); //OPEN EMPTY FILES RUN-LEVEL
            _memoryStreamForLevelsAndSigns = new MemoryStream();//OPEN EMPTY MEMORY STREAM FOR LEVELS AND BITS
            _levelsAndSignsBitStream = new PPMAEncoder.ByteStreamWriter(_memoryStreamForLevelsAndSigns); //OPEN EMPTY BIT_WRITER FOR LEVELS AND BITS

            _msForDCDiff = new MemoryStream();
            _DCDiffBitStream = new PPMAEncoder.ByteStreamWriter(_msForDCDiff);

            _fileDCBitSizeForEncoding = new FileStream(DCBitSizeForEncoding, FileMode.Create);

        }

        /// <summary>
        /// Call after the prepare methods; encode steps may already have closed these FileStreams,
        /// and closing one twice is allowed.
        /// </summary>
        public void Close()
        {
            _fileDCBitSizeForEncoding.Close();
            _runLevelBitSizeForEncoding.Close();
            _levelsAndSignsBitStream.Close();
        }

        /// <summary>
        /// Reads 63-coefficient blocks until a read returns nothing. The run-level file is closed
        /// first so its bytes are flushed before the encoder opens it.
        /// </summary>
        public void ReadPrepareEncodeACFromACFileByBlock()
        {
            using (FileStream reader = new FileStream(binAC, FileMode.Open))
            {
                while (PrepareACDataByBlock63(reader))
                {
                }
                _runLevelBitSizeForEncoding.Close();
                EncodeRunLevelFromFile();
            }
        }
        public void ReadPrepareEncodeDCFromDCFile()
        {
            ReadDCFromDCFileAndComputeDiffs();
        }


        private void EncodeDCFromFile()
        {
            _fileDCBitSizeForEncoding.Close();
            Program.LaunchPPMAEncoder(DCBitSizeForEncoding);
        }
        private void EncodeRunLevelFromFile()
        {
            Program.LaunchPPMAEncoder(RunLevelBitSizeForEncoding);
        }
        /// <summary>
        /// Position must go back to 0 because writing leaves it at the end, and CopyTo would
        /// otherwise copy nothing.
        /// </summary>
        private void EncodeLevelAndSign()
        {
            using (var fs = new FileStream(LevelsAndSigns, FileMode.Create))
            {
                _memoryStreamForLevelsAndSigns.Position = 0;
                _memoryStreamForLevelsAndSigns.CopyTo(fs);
            }

            Program.LaunchPPMAEncoder(LevelsAndSigns);
        }
        /// <summary>
        /// The first value only sets _prevDC, so n values in the file give n−1 differences.
        /// </summary>
        private void ReadDCFromDCFileAndComputeDiffs()
        {
            using (FileStream reader = new FileStream(binDC, FileMode.Open))
            using (MemoryStream diffStream = _DCDiffstream = new MemoryStream())
            {
                byte[] prevDC = new byte[2];
                reader.Read(prevDC, 0, 2);
                _prevDC = BitConverter.ToInt16(prevDC, 0);

                while (ReadDCAndComputeDiff(reader))
                {
                }
                EncodeDCFromFile();
            }
        }

        private bool ReadDCAndComputeDiff(FileStream dcReader)
        {
            byte[] dcRead = new byte[2];
            int countRead = dcReader.Read(dcRead, 0, 2);

            if (countRead == 0)
            {
                return false;
            }

            short curDC = BitConverter.ToInt16(dcRead, 0);

            // Previous minus current: prev 10, cur 7 gives 3. The cast to short wraps results
            // outside the 16-bit range.
            short diff = (short)(_prevDC - curDC);

            _prevDC = curDC;

            WriteDCDiffBitSizeToFile(diff);

            return true;
        }

        /// <summary>
        /// Example: diff 3 writes size 2 and bits 1,1,0. Diff −5 writes size 3 and bits 1,0,1,1,
        /// where the last bit is the sign.
        /// </summary>
        private void WriteDCDiffBitSizeToFile(short diff)
        {
            if (diff > 0)
            {
                string levelInBin = Convert.ToString(diff, 2);
                byte levelBitSize = Convert.ToByte(levelInBin.Length);
                _fileDCBitSizeForEncoding.WriteByte(levelBitSize);
                WriteDCDiffToMemoryStream(isNegative: false, dcDiffInBin: levelInBin);
            }
            else if (diff < 0)
            {
                short positive = Math.Abs(diff);
                string levelInBin = Convert.ToString(positive, 2);
                byte levelBitSize = Convert.ToByte(levelInBin.Length);
                _fileDCBitSizeForEncoding.WriteByte(levelBitSize);
                WriteDCDiffToMemoryStream(isNegative: true, dcDiffInBin: levelInBin);
            }
            else //0
            {
                // Zero gets size 1 and a single 0 bit, with no sign bit after it.
                _fileDCBitSizeForEncoding.WriteByte(1); //0 - знаків нэт, есть 1 нулевой
                _DCDiffBitStream.Write(0);
            }
        }
        /// <summary>
        /// Copies the raw DC bytes into a memory stream and reports the largest absolute value.
        /// </summary>
        public void ReadDCFromDCFile()
        {
            using (FileStream reader = new FileStream(binDC, FileMode.Open))
            using (MemoryStream rawDCStream = _DCstream = new MemoryStream())
            {
                while (ReadRawDC(reader))
                {
                }
                Console.WriteLine($"Max Abs DC: {_dDCAbsmax}");
            }
        }

        public void ReadACFromACFile()
        {
            using (FileStream reader = new FileStream(binAC, FileMode.Open))
            using (MemoryStream rawACStream = _ACstream = new MemoryStream())
            {
                while (ReadACToEnd(reader))
                {
                }
                Console.WriteLine($"Max Abs AC: {_dACAbsmax}");
                _dACAbsmax = 0;
            }
        }

        /// <summary>
        /// Expects each 2-byte DC value to be followed by 63 two-byte AC values. ReadAC always
        /// returns false, so its inner loop runs once per DC value.
        /// </summary>
        public void ReadBlocksFromJpg()
        {
            using (FileStream reader = new FileStream(inputFile, FileMode.Open))

            using (MemoryStream rawDCStream = _DCstream = new MemoryStream())
            using (MemoryStream rawACStream = _ACstream = new MemoryStream())
            {
                while (ReadRawDC(reader))
                {
                    while (ReadAC(reader))
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Scans the whole file in 126-byte chunks and returns the most negative value, or
        /// short.MaxValue if none is negative. It then rewinds the stream so the caller can read
        /// from the start.
        /// </summary>
        int GetMinValueOfAC(FileStream reader)
        {
            var acBytes = new byte[126];
            int c = 0;
            short val = short.MaxValue;


            while ((c = reader.Read(acBytes, 0, 126)) != 0)
            {
                for (int j = 0; j < 126; j += 2)
                {
                    short ac = BitConverter.ToInt16(acBytes, j);
                    if (ac < 0 && ac < val)
                    {
                        val = ac;
                    }
                }
            }
            reader.Position = 0;
            return val;

        }

        /// <summary>
        /// Example: coefficients 0,0,5,0,−2 give the pairs (2,3) and (1,2), and the bit writer gets
        /// 1,0,1,0 then 1,0,1.
        /// </summary>
        bool PrepareACDataByBlock63(FileStream reader)
        {
            var ac = new byte[126];
            int c = reader.Read(ac, 0, 126);


            byte zeroRun = 0;
            for (int j = 0; j < 126; j += 2)
            {
                // Builds the value explicitly as little-endian from the low byte at j and the high
                // byte at j+1.
                short shortAc = (short)((ac[j + 1] << 8) | ac[j]);



                if (shortAc > 0)
                {
                    string levelInBin = Convert.ToString(shortAc, 2);
                    byte levelBitSize = Convert.ToByte(levelInBin.Length);
                    WriteRunLevelToFile(zeroRun, levelBitSize);
                    WriteLevelAndSignToMemoryStream(isNegative: false, levelInBin: levelInBin);
                    zeroRun = 0;
                }
                else if (shortAc < 0)
                {
                    short positive = Math.Abs(shortAc);
                    string levelInBin = Convert.ToString(positive, 2);
                    byte levelBitSize = Convert.ToByte(levelInBin.Length);
                    WriteRunLevelToFile(zeroRun, levelBitSize);
                    WriteLevelAndSignToMemoryStream(isNegative: true, levelInBin: levelInBin);
                    zeroRun = 0;
                }
                else
                {
                    zeroRun++;
                }
            }
            // Zeros after the last nonzero coefficient produce no pair, and the run starts again
            // at 0 for the next block.
            zeroRun = 0;


            // An empty read leaves the new buffer all zeros, so the loop wrote nothing. False then
            // ends the caller's loop.
            if (c == 0)
            {
                return false;
            }
            return true;
        }

        private void WriteRunLevelToFile(byte run, byte levelBitSize)
        {
            _runLevelBitSizeForEncoding.WriteByte(run);
            _runLevelBitSizeForEncoding.WriteByte(levelBitSize);
        }
        private void WriteLevelAndSignToMemoryStream(bool isNegative, string levelInBin)
        {
            foreach (var binVal in levelInBin)
            {
                // char.GetNumericValue maps '0' and '1' to 0 and 1, and each is written as one
                // bit.
                _levelsAndSignsBitStream.Write(Convert.ToInt32(char.GetNumericValue(binVal)));
            }
            _levelsAndSignsBitStream.Write(Convert.ToInt32(isNegative));
        }
        private void WriteDCDiffToMemoryStream(bool isNegative, string dcDiffInBin)
        {
            foreach (var binVal in dcDiffInBin)
            {
                _DCDiffBitStream.Write(Convert.ToInt32(char.GetNumericValue(binVal)));
            }
            _DCDiffBitStream.Write(Convert.ToInt32(isNegative));
        }
        /// <summary>
        /// Copies one 2-byte AC value and updates the maximum. At end of file it writes zero bytes
        /// and returns false.
        /// </summary>
        public bool ReadACToEnd(FileStream reader)
        {
            byte[] ac = new byte[2];
            int c = reader.Read(ac, 0, 2);

            short curAc = BitConverter.ToInt16(ac, 0);

            if (Math.Abs(curAc) > _dACAbsmax)
            {
                _dACAbsmax = Math.Abs(curAc);
            }

            _ACstream.Write(ac, 0, c);
            if (c == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same as ReadACToEnd but for DC values. The value from an empty read is an all-zero
        /// buffer, so it does not raise the maximum.
        /// </summary>
        public bool ReadRawDC(FileStream reader)
        {
            byte[] dc = new byte[2];
            int c = reader.Read(dc, 0, 2);

            short curDC = BitConverter.ToInt16(dc, 0);

            if (Math.Abs(curDC) > _dDCAbsmax)
            {
                _dDCAbsmax = Math.Abs(curDC);
            }

            _DCstream.Write(dc, 0, c);
            if (c == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies up to 63 AC values, one block, and stops early at end of input.
        /// </summary>
        public bool ReadAC(FileStream reader)
        {
            byte[] ac = new byte[2];
            for (int i = 0; i < 63; i++)
            {
                int c = reader.Read(ac, 0, 2);

                _ACstream.Write(ac, 0, c);

                if (c == 0)
                {
                    return false;
                }
            }
            return false;
        }
    }
}
