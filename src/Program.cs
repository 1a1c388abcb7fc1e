/*
 * Command-line driver that encodes each JPEG path given as an argument and prints the sizes of the
 * original and the produced file with running totals. JustRunEncoder holds the full call order
 * DCTCoeffProcessor needs: read coefficients, write headers, encode and assemble the DC section,
 * then the AC section, then merge and write. Jpeg30or60 runs the same order without headers over
 * every file in a folder and prints the static debug totals. The other helpers launch the decoder
 * or encoder executables directly and feed Reader with the decoder's output.
 */
using System;
using System.IO;

namespace JPEGEnhancer
{
    class Program
    {
        /// <summary>
        /// Mutable, because ShowMaxACDCAbs and ShowMaxRun reassign it to each file before
        /// LaunchJPEGCppDecoder reads it.
        /// </summary>
        static string jpeg = @"C:\Users\demo\Programming\lab2\test\airplane30.jpg";
        private const string pathTo30 = @"C:\Users\demo\Programming\lab2\test\jpeg30";
        private const string pathTo80 = @"C:\Users\demo\Programming\lab2\test\jpeg80";
        
        private const string decodedJpg = @"C:\Users\demo\Programming\lab2\test\Decodedairplane30";
        
        private const string prefixForACandDC = "Airplane";
        private const string outputFolder = "OutPutPatokaExtension";

        /// <summary>
        /// Passes the quoted input JPEG path, the decoded output path and the prefix for
        /// coefficient files to the decoder, then waits for it; start errors are printed.
        /// </summary>
        private static void LaunchJPEGCppDecoder()
        {
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
            
            startInfo.CreateNoWindow = false;
            startInfo.UseShellExecute = false;
            startInfo.FileName = @"JPGDec.exe";
            startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            startInfo.Arguments = "\"" + jpeg + "\"" + @" " + decodedJpg + @" " + prefixForACandDC;
            
            try
            {
                // Start the process with the info we specified.
                // Call WaitForExit and then the using statement will close.
                using (System.Diagnostics.Process exeProcess = System.Diagnostics.Process.Start(startInfo))
                {
                    exeProcess.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR: " + ex.Message);
            }
        }
        
        /// <summary>
        /// A null file name starts the encoder with no arguments; any exception is ignored without
        /// output.
        /// </summary>
        public static void LaunchPPMAEncoder(string fileForEncode)
        {
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
            
            startInfo.CreateNoWindow = false;
            startInfo.UseShellExecute = false;
            
            startInfo.FileName = @"PPMAEncoder.exe";
            startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            startInfo.Arguments = fileForEncode == null ? "" : "\"" + fileForEncode + "\"";
            
            try
            {
                // Start the process with the info we specified.
                // Call WaitForExit and then the using statement will close.
                using (System.Diagnostics.Process exeProcess = System.Diagnostics.Process.Start(startInfo))
                {
                    exeProcess.WaitForExit();
                }
            }
            catch
            {
            }
            
        }
        /// <summary>
        /// The output folder must exist before processing, since WriteMergedDCAndACToFile writes
        /// into it; the final ReadLine keeps the console open until Enter.
        /// </summary>
        static void Main(string[] args)
        {
            if (!Directory.Exists(outputFolder))
            {
                Directory.CreateDirectory(outputFolder);
            }
            ProccessFileByArgs(args);

            Console.ReadLine();
        }

        private static void ProccessFileByArgs(string[] args)
        {
            long total = 0;
            long enhanced = 0;
            foreach (var path in args)
            {
                // Encoding runs first so that the output file opened below exists; FileMode.Open
                // throws if it does not.
                JustRunEncoder(path, outputFolder);
                
                
                using (FileStream file = new FileStream(path, FileMode.Open))
                {
                    Console.WriteLine($"{path}: {file.Length}");
                    total += file.Length;
                }
                // Rebuilds the same name WriteMergedDCAndACToFile produced: the input path minus
                // its last four characters plus the suffix.
                using (FileStream file = new FileStream(outputFolder + "\\" + path.Substring(0,path.Length - 4) + "EnhancedJPG.patoka", FileMode.Open))
                {
                    Console.WriteLine($"{path.Substring(0,path.Length - 4)}EnhancedJPG.patoka: {file.Length}");
                    enhanced += file.Length;
                }

                Console.WriteLine();
            }
            
            Console.WriteLine($"sizeOfJPG: {total}");
            Console.WriteLine($"sizeOfMy: {enhanced}"); 
            
            
        }

        /// <summary>
        /// The using block disposes every stream in the processor even when a step throws.
        /// </summary>
        private static void JustRunEncoder(string jpgPath, string outputFolder)
        {
            using (DCTCoeffProcessor processor = new DCTCoeffProcessor(jpgPath, outputFolder))
            {
                processor.ReadDCAndACFromJPEG();
                // Headers are appended to the final stream before any DC or AC data, so they lead
                // the container.
                var headers = JPEGReader.ReadHeaders(jpgPath);
                processor.WriteHeadersToFinalMs(headers);
                
                //DC ENCODE
                processor.WriteBitSizeOfDiffAndBinOfDCToMs();
                processor.EncodeDataForEntropyToFile(JPEGWriter.FileWithBitSizeDC);
                processor.ReadEncodedDataFromFileToMs(JPEGWriter.FileWithBitSizeDCZipped);
                // The DC section is completed before AC work starts; FormDCInfoToOutputMS needs
                // the compressed lengths just read back.
                processor.FormDCInfoToOutputMS();
                
                //AC ENCODE
                processor.WriteRunAndLevelBitSizeToMs();
                processor.EncodeDataForEntropyToFile(JPEGWriter.FileWithRunAndLevelBitSizeAC);
                processor.ReadEncodedDataFromFileToMs(JPEGWriter.FileWithRunAndLevelBitSizeACZipped);
                processor.FormACInfoToOutputMS();
                
                //Merge DC AC,  Format:Headers; DCblockSize; DCEncodedDataSize; DCEncodedData
                processor.MergeOutputDCWithAC();
                processor.WriteMergedDCAndACToFile();
            }
            
        }

        /// <summary>
        /// Prints the label, then processes the quality-80 folder with a starting total of 0.
        /// </summary>
        static void ShowFinalBytesWithoutHeaders80JPG()
        {
            Console.WriteLine("withOUT Headers");
            
            Jpeg30or60(pathTo80, 0);
        }
        
        static void ShowFinalBytesWithoutHeaders30JPG()
        {
            Console.WriteLine("withOUT Headers");
            
            Jpeg30or60(pathTo30, 0);
        }
        
        static void ShowFinalBytesWithoutHeaders()
        {
            Console.WriteLine("withOUT Headers");
            
            Jpeg30or60(pathTo30, 0);
            Jpeg30or60(pathTo80, 0);
        }

        /// <summary>
        /// The total parameter starts from the caller's value and grows by each file's length. No
        /// headers are written, so each output holds only the DC and AC sections.
        /// </summary>
        private static void Jpeg30or60(string pathTo30Or60Jpg, long total30or60JPGsize)
        {
            
            Console.WriteLine(pathTo30Or60Jpg);
            

            foreach (string path in Directory.GetFiles(pathTo30Or60Jpg))
            {
                using (FileStream file = new FileStream(path, FileMode.Open))
                {
                    Console.WriteLine($"JPEG file size: {file.Length}");
                    total30or60JPGsize += file.Length;
                }
                using (DCTCoeffProcessor processor = new DCTCoeffProcessor(path, outputFolder))
                {
                    processor.ReadDCAndACFromJPEG();
                    //DC ENCODE
                    processor.WriteBitSizeOfDiffAndBinOfDCToMs();
                    processor.EncodeDataForEntropyToFile(JPEGWriter.FileWithBitSizeDC);
                    processor.ReadEncodedDataFromFileToMs(JPEGWriter.FileWithBitSizeDCZipped);
                    processor.FormDCInfoToOutputMS();
                
                    //AC ENCODE
                    processor.WriteRunAndLevelBitSizeToMs();
                    processor.EncodeDataForEntropyToFile(JPEGWriter.FileWithRunAndLevelBitSizeAC);
                    processor.ReadEncodedDataFromFileToMs(JPEGWriter.FileWithRunAndLevelBitSizeACZipped);
                    processor.FormACInfoToOutputMS();
                
                    //Merge DC AC  Format:DCblockSize; DCEncodedDataSize; DCEncodedData
                    processor.MergeOutputDCWithAC();
                    processor.WriteMergedDCAndACToFile();
                }
            }

            Console.ForegroundColor = ConsoleColor.DarkRed;
            Console.WriteLine($"total30or60JPGsize   : {total30or60JPGsize}");
            Console.WriteLine($"DebugTotalOfAllZipped: {DCTCoeffProcessor.DebugTotalOfAllZipped}");
            Console.WriteLine($"DebugTotalOfDCPart: {DCTCoeffProcessor.DebugTotalOfDCPart}");
            Console.WriteLine($"DebugTotalOfACPart: {DCTCoeffProcessor.DebugTotalOfACPart}");
            // Only the combined total is reset here; the DC and AC part totals carry over into
            // later calls.
            DCTCoeffProcessor.DebugTotalOfAllZipped = 0;
            Console.ResetColor();
        }

        /// <summary>
        /// For each file in both folders, sets jpeg, runs the decoder on it, then lets a Reader
        /// read the DC and AC coefficient files before closing it.
        /// </summary>
        static void ShowMaxACDCAbs()
        {
                Console.WriteLine("Jpg30:");
            foreach (string path in Directory.GetFiles(pathTo30))
            {
                jpeg = path;
                Console.WriteLine(jpeg);
                LaunchJPEGCppDecoder();
                Reader MaxACDCReader = new Reader();
                MaxACDCReader.ReadDCFromDCFile();
                MaxACDCReader.ReadACFromACFile();
                MaxACDCReader.Close();
                Console.WriteLine();
            }
            
            Console.WriteLine("Jpg80:");
            foreach (string path in Directory.GetFiles(pathTo80))
            {
                jpeg = path;
                Console.WriteLine(jpeg);
                LaunchJPEGCppDecoder();
                Reader MaxACDCReader = new Reader();
                MaxACDCReader.ReadDCFromDCFile();
                MaxACDCReader.ReadACFromACFile();
                MaxACDCReader.Close();
                Console.WriteLine();
            }
        }
        
        /// <summary>
        /// Same loop over both folders as ShowMaxACDCAbs, but the Reader processes the AC file
        /// block by block.
        /// </summary>
        static void ShowMaxRun()
        {
            Console.WriteLine("Jpg30:");
            foreach (string path in Directory.GetFiles(pathTo30))
            {
                jpeg = path;
                Console.WriteLine(jpeg);
                LaunchJPEGCppDecoder();
                Reader MaxACDCReader = new Reader();
                MaxACDCReader.ReadPrepareEncodeACFromACFileByBlock();
                MaxACDCReader.Close();
                Console.WriteLine();
            }
            
            Console.WriteLine("Jpg80:");
            foreach (string path in Directory.GetFiles(pathTo80))
            {
                jpeg = path;
                Console.WriteLine(jpeg);
                LaunchJPEGCppDecoder();
                Reader MaxACDCReader = new Reader();
                MaxACDCReader.ReadPrepareEncodeACFromACFileByBlock();
                MaxACDCReader.Close();
                Console.WriteLine();
            }
        }
        
    }
}
