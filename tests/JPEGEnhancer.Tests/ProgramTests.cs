/*
 * Runs the built JPEGEnhancer.exe under mono on two sample JPEGs in a fresh temporary folder. It
 * then checks the exit code, the sizes printed for each input and output, the header values at the
 * start of each .patoka file, and the printed totals. Parallel test runs are turned off because
 * other tests change the process-wide working directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JPEGEnhancer.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void EncodesEachJpegAndPrintsTheSizes()
        {
            string programFolder = AppDomain.CurrentDomain.BaseDirectory;
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            foreach (var name in new[] {"picture.jpg", "gray.jpg"})
            {
                File.Copy(Path.Combine(programFolder, "Samples", name), Path.Combine(folder, name));
            }

            var startInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(programFolder, "JPEGEnhancer.exe") + "\" picture.jpg gray.jpg")
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            // Lets Mono resolve Windows-style backslash paths and names that differ in case.
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Puts the test build folder first on PATH, so executables launched by bare name are
            // looked up there before anywhere else.
            startInfo.EnvironmentVariables["PATH"] = programFolder + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            string output;
            using (Process process = Process.Start(startInfo))
            {
                process.StandardInput.Close();
                // Reading all output before WaitForExit keeps the child from blocking on a full
                // output pipe.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }

            long jpegTotal = 0;
            long patokaTotal = 0;
            // Height, width and number of components of each sample.
            foreach (var sample in new[] {new[] {"picture", "21", "37", "3"}, new[] {"gray", "19", "29", "1"}})
            {
                long jpegSize = new FileInfo(Path.Combine(folder, sample[0] + ".jpg")).Length;
                byte[] patoka = File.ReadAllBytes(Path.Combine(folder, "OutPutPatokaExtension", sample[0] + "EnhancedJPG.patoka"));
                Assert.Contains($"{sample[0]}.jpg: {jpegSize}{Environment.NewLine}", output);
                Assert.Contains($"{sample[0]}EnhancedJPG.patoka: {patoka.Length}{Environment.NewLine}", output);
                for (int i = 0; i < 3; i++)
                {
                    // Each container starts with height, width and component count as Int16
                    // values, compared here with the values listed for the sample.
                    Assert.Equal(short.Parse(sample[i + 1]), BitConverter.ToInt16(patoka, 2 * i));
                }
                jpegTotal += jpegSize;
                patokaTotal += patoka.Length;
            }
            Assert.Contains($"sizeOfJPG: {jpegTotal}{Environment.NewLine}sizeOfMy: {patokaTotal}", output);
        }
    }
}
