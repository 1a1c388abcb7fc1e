/*
 * Converts the DC and AC coefficients of one JPEG into a compact container stream and writes it to
 * a file. An external decoder supplies the coefficients as 16-bit values. DC values become
 * successive differences, and each difference is split into a bit-length byte plus its
 * sign-magnitude bits. AC values are taken 63 per block as (zero run, bit length) byte pairs with
 * an end marker, plus the same kind of value bits. The length bytes pass through the external
 * encoder by temp file and come back compressed. Each section is then laid out as compressed
 * lengths, a 4-byte bit count and packed bits. The public methods share all these streams, so they
 * must run in the order Program.JustRunEncoder uses.
 */
using System;
using System.IO;
using PPMAEncoder;

namespace JPEGEnhancer
{
    internal class DCTCoeffProcessor: IDisposable
    {
        private const string BinaryDC = "DC";
        private const string BinaryAC = "AC";
        /// <summary>
        /// Written in place of a trailing zero run; a run count never exceeds 62 within a 63-value
        /// block, so 0xFF cannot be mistaken for one.
        /// </summary>
        private const byte EOB = 0xFF;

        /// <summary>
        /// Raw coefficients loaded by ReadDCAndACFromJPEG, two bytes (one Int16) per value; the AC
        /// stream holds 63 values per block.
        /// </summary>
        private MemoryStream _ACmsBy2Bytes = new MemoryStream();
        private MemoryStream _DCmsBy2Bytes = new MemoryStream();
        
        /// <summary>
        /// One byte per DC difference giving its bit length, 0 for a zero difference; this is the
        /// input handed to the external encoder.
        /// </summary>
        private MemoryStream _DCbitSizeMs = new MemoryStream();
        /// <summary>
        /// Packed value bits of every nonzero DC difference, filled through _DCbinDCBitStream.
        /// </summary>
        private MemoryStream _DCbinDCMs = new MemoryStream();
        
        /// <summary>
        /// Zero-run and bit-length byte pairs per nonzero AC value, plus an EOB byte for blocks
        /// that end in zeros; handed to the external encoder.
        /// </summary>
        private MemoryStream _ACRunAndLevelBitSizeMs = new MemoryStream();
        private MemoryStream _ACLevelMs = new MemoryStream();
       
        private ByteStreamWriter _DCbinDCBitStream;
        private int DCBinTotalPayloadBits;
        private long DCBinTotalByte;
        
        private ByteStreamWriter _ACLevelBitStream;
        private int ACBinTotalPayloadBits;
        private long ACBinTotalByte;

        /// <summary>
        /// Compressed bytes read back from the encoder's output files by
        /// ReadEncodedDataFromFileToMs.
        /// </summary>
        private MemoryStream _encodedDCBitSizeMs = new MemoryStream();
        private MemoryStream _encodedACRunLevelBitSizeMs = new MemoryStream();
        
        private MemoryStream _outputDCms = new MemoryStream();
        private MemoryStream _outputACms = new MemoryStream();
        /// <summary>
        /// Headers, then the DC section, then the AC section, in the order MergeOutputDCWithAC and
        /// WriteHeadersToFinalMs append them.
        /// </summary>
        private MemoryStream _finalMs = new MemoryStream();
        
        /// <summary>
        /// Previous DC value in read order, carried across loop iterations of
        /// WriteBitSizeOfDiffAndBinOfDCToMs.
        /// </summary>
        private short _prevDC;
        private readonly string _initialJpgPath;
        private readonly JPEGReader _jpgReader;
        private readonly string _outputFolder;

        //Debug
        public static long DebugTotalOfAllZipped;
        /// <summary>
        /// Static, so these totals accumulate across every processor instance in the process until
        /// reset.
        /// </summary>
        public static long DebugTotalOfDCPart;
        public static long DebugTotalOfACPart;
        
        public DCTCoeffProcessor(string jpgName, string outputFolder)
        {
            // Each bit writer appends into its own memory stream, so bits written through them
            // land in _DCbinDCMs and _ACLevelMs.
            _DCbinDCBitStream = new ByteStreamWriter(_DCbinDCMs);
            _ACLevelBitStream = new ByteStreamWriter(_ACLevelMs);
            _jpgReader = new JPEGReader(jpgName);
            _initialJpgPath = jpgName;
            _outputFolder = outputFolder;
        }

        public void WriteMergedDCAndACToFile()
        {
            // The output name drops the last four characters of the input path (such as ".jpg")
            // and appends a suffix, so "pic.jpg" becomes "picEnhancedJPG" plus the extension
            // inside the output folder.
            JPEGWriter.CopyMemoryStreamToFile(_finalMs, _outputFolder + "\\" + _initialJpgPath.Substring(0, _initialJpgPath.Length - 4) + "EnhancedJPG.patoka");
        }
        
        /// <summary>
        /// Must follow WriteHeadersToFinalMs, FormDCInfoToOutputMS and FormACInfoToOutputMS,
        /// because it appends both finished sections after whatever _finalMs already holds.
        /// </summary>
        public void MergeOutputDCWithAC()
        {
            JPEGWriter.MergeTwoMemoryStream(_outputDCms, _finalMs);
            Console.WriteLine($"_outputDCms len is {_outputDCms.Length}");
            JPEGWriter.MergeTwoMemoryStream(_outputACms, _finalMs);
            Console.WriteLine($"_outputACms len is {_outputACms.Length}");
            Console.WriteLine($"Total size: {_outputDCms.Length + _outputACms.Length}");
            Console.WriteLine();
            
            
            DebugTotalOfAllZipped += _outputDCms.Length + _outputACms.Length;
            DebugTotalOfDCPart += _outputDCms.Length;
            DebugTotalOfACPart += _outputACms.Length;
        }

        /// <summary>
        /// Layout of the DC section: compressed bit-length bytes, then a 4-byte Int32 count of
        /// payload bits in machine byte order, then the padded packed bits.
        /// </summary>
        public void FormDCInfoToOutputMS()
        {
            //Copy encoded bit sizes to OutputDCStream
            //Add bit count
            //Put DCBinDCMs to final OutputDCStream
            
            JPEGWriter.MergeTwoMemoryStream(_encodedDCBitSizeMs, _outputDCms);
            
            // Uses the count saved before zero padding, so a reader can tell where real bits stop
            // inside the last byte.
            byte[] DCBinTotalPayloadBitsBytes = BitConverter.GetBytes(DCBinTotalPayloadBits);
            _outputDCms.Write(DCBinTotalPayloadBitsBytes, 0, 4);
            
            JPEGWriter.MergeTwoMemoryStream(_DCbinDCMs, _outputDCms);
        }
        
        /// <summary>
        /// The AC section mirrors the DC one: compressed run/length bytes, 4-byte payload bit
        /// count, packed level bits.
        /// </summary>
        public void FormACInfoToOutputMS()
        {
            //Copy encoded run and level bit sizes to OutputACStream
            //Add bit count
            //Put ACLevelMs to final OutputACStream
            
            JPEGWriter.MergeTwoMemoryStream(_encodedACRunLevelBitSizeMs, _outputACms);
            
            byte[] ACBinTotalPayloadBitsBytes = BitConverter.GetBytes(ACBinTotalPayloadBits);
            _outputACms.Write(ACBinTotalPayloadBitsBytes, 0, 4);
            
            JPEGWriter.MergeTwoMemoryStream(_ACLevelMs, _outputACms);
        }
        
        /// <summary>
        /// Loads the encoder's output into the stream matching the file name; any other name loads
        /// nothing, and CleanUpTempFiles is called in every case.
        /// </summary>
        public void ReadEncodedDataFromFileToMs(string fileName)
        {
            if (fileName == JPEGWriter.FileWithBitSizeDCZipped)
            {
                JPEGReader.ReadFileToMSBy1Byte(fileName, _encodedDCBitSizeMs);
            }

            if (fileName == JPEGWriter.FileWithRunAndLevelBitSizeACZipped)
            {
                JPEGReader.ReadFileToMSBy1Byte(fileName, _encodedACRunLevelBitSizeMs);
            }
            JPEGReader.CleanUpTempFiles(fileName);
        }

        /// <summary>
        /// Dumps the uncompressed length bytes to a temp file of the given name, then runs the
        /// external encoder on that name and waits for it.
        /// </summary>
        public void EncodeDataForEntropyToFile(string fileName)
        {
            if (fileName == JPEGWriter.FileWithBitSizeDC)
            {
                JPEGWriter.CopyMemoryStreamToFile(_DCbitSizeMs, fileName);
                JPEGWriter.LaunchPPMAEncoderExe(fileName, JPEGWriter.FileWithBitSizeDC);
            }

            else if (fileName == JPEGWriter.FileWithRunAndLevelBitSizeAC)
            {
                JPEGWriter.CopyMemoryStreamToFile(_ACRunAndLevelBitSizeMs, fileName);
                JPEGWriter.LaunchPPMAEncoderExe(fileName, JPEGWriter.FileWithRunAndLevelBitSizeAC);
            }
        }

        /// <summary>
        /// The first DC value is written as its own difference; every later one is written as
        /// previous minus current. For example, DC values 10, 7 and 7 give differences 10, 3 and 0,
        /// and a decoder rebuilds each value as previous minus difference.
        /// </summary>
        public void WriteBitSizeOfDiffAndBinOfDCToMs()
        {
            var buffer = new byte[2];

            int readedBytes = 0;
            //Read FirstPrev DC
            _DCmsBy2Bytes.Read(buffer, 0, 2);
            _prevDC = BitConverter.ToInt16(buffer, 0);

            WriteDCDiffToEncodingMSAndBitMS(_prevDC);

            //Read Keep reading File
            while ((readedBytes = _DCmsBy2Bytes.Read(buffer, 0, 2)) != 0)
            {
                var curr = BitConverter.ToInt16(buffer, 0);
                var diff = (short) (_prevDC - curr);
                _prevDC = curr;
                WriteDCDiffToEncodingMSAndBitMS(diff);
            }

            // Captured before FillZeroForByteEnding, whose padding is written afterwards.
            DCBinTotalPayloadBits = _DCbinDCBitStream.TotalPayloadBits;
            _DCbinDCBitStream.FillZeroForByteEnding();
            DCBinTotalByte = _DCbinDCMs.Length;
        }

        /// <summary>
        /// Must run before any encoding step, since both raw coefficient streams are empty until
        /// the decoder has written its DC and AC files.
        /// </summary>
        public void ReadDCAndACFromJPEG()
        {
            _jpgReader.LaunchJPGDecExe();
            JPEGReader.ReadFileToMSBy2Bytes(BinaryDC, _DCmsBy2Bytes);
            JPEGReader.ReadFileToMSBy2Bytes(BinaryAC, _ACmsBy2Bytes);
        }

        /// <summary>
        /// Positive and negative differences both record the magnitude's bit length; zero records
        /// length 0 and writes no bits, so the length alone tells a reader whether value bits
        /// follow.
        /// </summary>
        private void WriteDCDiffToEncodingMSAndBitMS(short diff)
        {
            string signedBinary;
            byte signedBinaryLength;

            if (diff > 0)
            {
                signedBinary = Convert.ToString(diff, 2);
                signedBinaryLength = Convert.ToByte(signedBinary.Length);

                //Write to Encoded (to entropy encoder) ms
                _DCbitSizeMs.WriteByte(signedBinaryLength);

                //Write to BitWriter
                WriteBinarySignedCoeffToMS(_DCbinDCBitStream, false, signedBinary);
            }
            else if (diff < 0)
            {
                var absValue = Math.Abs(diff);
                signedBinary = Convert.ToString(absValue, 2);
                signedBinaryLength = Convert.ToByte(signedBinary.Length);

                //Write to Encoded (to entropy encoder) ms
                _DCbitSizeMs.WriteByte(signedBinaryLength);

                //Write to BitWriter
                WriteBinarySignedCoeffToMS(_DCbinDCBitStream, true, signedBinary);
            }
            else
            {
                _DCbitSizeMs.WriteByte(0);
            }
        }

        /// <summary>
        /// Writes magnitude bits unchanged for positive values and inverted for negative ones, so
        /// positives start with 1 and negatives with 0, as in JPEG's own coefficient bits. Example:
        /// -5 has magnitude "101"; ~5 is -6, whose 32-bit form ends in "010", and the last 3
        /// characters "010" are written.
        /// </summary>
        private void WriteBinarySignedCoeffToMS(ByteStreamWriter binaryStream, bool isNegative, string binarySignedCoeff)
        {
            var len = binarySignedCoeff.Length;
            var output = binarySignedCoeff;
            var intSigned = Convert.ToInt32(binarySignedCoeff, 2);
            if (isNegative)
            {
                var reverted = ~intSigned;
                var negStr = Convert.ToString(reverted, 2);
                // Convert.ToString of a negative int yields all 32 two's-complement bits, so only
                // the last len characters are kept.
                output = negStr.Substring(negStr.Length - len);
            }

            foreach (var binVal in output)
            {
                // Each '0' or '1' character becomes one bit written to the stream.
                binaryStream.Write(Convert.ToInt32(char.GetNumericValue(binVal)));
            }
        }

        /// <summary>
        /// Consumes the AC stream in 126-byte chunks, one block of 63 Int16 coefficients per chunk.
        /// </summary>
        public void WriteRunAndLevelBitSizeToMs()
        {     
            var oneBlockSize = 63 * 2;
            byte[] buffer = new byte[oneBlockSize];

            int readedBytes = 0;
            //Read first 63AC
            _ACmsBy2Bytes.Read(buffer, 0, oneBlockSize);
            do
            {
                WriteRunAndLevelBitSizeToEncodingMSAndBitMS(buffer);
                //Read next 63AC
                readedBytes = _ACmsBy2Bytes.Read(buffer, 0, oneBlockSize);
            } while (readedBytes != 0);
            
            ACBinTotalPayloadBits = _ACLevelBitStream.TotalPayloadBits;
            _ACLevelBitStream.FillZeroForByteEnding();
            ACBinTotalByte = _ACLevelMs.Length;
        }
        
        /// <summary>
        /// Example block 5, 0, 0, -2 followed by 59 zeros: writes pairs (0,3) and (2,2), then EOB,
        /// and the bits "101" and "01". A block ending in a nonzero value gets no EOB.
        /// </summary>
        private void WriteRunAndLevelBitSizeToEncodingMSAndBitMS(byte[] bufferWith63Ac)
        {
            byte zeroCount = 0;
            string signedBinary;
            byte signedBinaryLength;

            for (int i = 0; i < 63 * 2; i+=2)
            {
                var val = BitConverter.ToInt16(bufferWith63Ac, i);
                if (val > 0)
                {
                    signedBinary = Convert.ToString(val, 2);
                    signedBinaryLength = Convert.ToByte(signedBinary.Length);
                    
                    _ACRunAndLevelBitSizeMs.WriteByte(zeroCount);
                    _ACRunAndLevelBitSizeMs.WriteByte(signedBinaryLength);
                    //Write to BitWriter
                    WriteBinarySignedCoeffToMS(_ACLevelBitStream, false, signedBinary);

                    zeroCount = 0;
                }
                else if (val < 0)
                {
                    var absValue = Math.Abs(val);
                    signedBinary = Convert.ToString(absValue, 2);
                    signedBinaryLength = Convert.ToByte(signedBinary.Length);
                    
                    _ACRunAndLevelBitSizeMs.WriteByte(zeroCount);
                    _ACRunAndLevelBitSizeMs.WriteByte(signedBinaryLength);
                    WriteBinarySignedCoeffToMS(_ACLevelBitStream, true, signedBinary);
                    
                    zeroCount = 0;
                }
                else
                {
                    zeroCount++;
                }
            }

            // Zeros after the last nonzero value are not written as a pair; the single EOB byte
            // stands for the whole trailing run.
            if (zeroCount >= 1)
            {
                _ACRunAndLevelBitSizeMs.WriteByte(EOB);
            }
        }
        
        /// <summary>
        /// Each header value is appended as two bytes in machine byte order; call it before
        /// MergeOutputDCWithAC so headers lead the container.
        /// </summary>
        public void WriteHeadersToFinalMs(short[] headers)
        {
            foreach (var header in headers)
            {
                byte[] buffer = BitConverter.GetBytes(header);
                _finalMs.Write(buffer, 0, 2);
            }
        }

        /// <summary>
        /// Releases all eleven memory streams and both bit writers.
        /// </summary>
        public void Dispose()
        {
            _ACmsBy2Bytes?.Dispose();
            _DCmsBy2Bytes?.Dispose();
            _DCbitSizeMs?.Dispose();
            _DCbinDCMs?.Dispose();
            _ACRunAndLevelBitSizeMs?.Dispose();
            _ACLevelMs?.Dispose();
            _DCbinDCBitStream?.Dispose();
            _ACLevelBitStream?.Dispose();
            _encodedDCBitSizeMs?.Dispose();
            _encodedACRunLevelBitSizeMs?.Dispose();
            _outputDCms?.Dispose();
            _outputACms?.Dispose();
            _finalMs?.Dispose();
        }
    }
}
