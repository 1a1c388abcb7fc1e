/*
 * Holds the temp file names shared by the encoding pipeline and small helpers that run the
 * external encoder and copy streams to files or into each other.
 */
using System;
using System.IO;
using PPMAEncoder;

namespace JPEGEnhancer
{
    class JPEGWriter
    {
        private const string PPMAEncoderExe = "PPMAEncoder.exe";

        public const string FileWithBitSizeDC = "FileWithBitSizeDC";
        public const string FileWithBitSizeDCZipped = "FileWithBitSizeDCZipped";
        public const string FileWithRunAndLevelBitSizeAC = "FileWithRunAndLevelBitSizeAC";
        public const string FileWithRunAndLevelBitSizeACZipped = "FileWithRunAndLevelBitSizeACZipped";

        /// <summary>
        /// Only nameForCompressorProcessor reaches the encoder, as its single command-line
        /// argument.
        /// </summary>
        public static void LaunchPPMAEncoderExe(string fileWithBitSize, string nameForCompressorProcessor)
        {
            ExternalExeHelper.LaunchExecutableFile(PPMAEncoderExe, new []{nameForCompressorProcessor});
        }

        public static void CopyMemoryStreamToFile(Stream memoryStream, string fileNameRecepient)
        {
            // Deleting first lets FileMode.CreateNew succeed when a previous run left the file
            // behind; File.Delete does nothing if it is absent.
            File.Delete(fileNameRecepient);
            using (FileStream file = new FileStream(fileNameRecepient, FileMode.CreateNew))
            {
                memoryStream.Position = 0;
                memoryStream.CopyTo(file);
            }
        }
        
        /// <summary>
        /// Rewinds the donor and appends all of it at the recipient's current position, leaving the
        /// donor positioned at its end.
        /// </summary>
        public static void MergeTwoMemoryStream(Stream donor, Stream recipient)
        {
            donor.Position = 0;
            donor.CopyTo(recipient);
        }
    }
}
