// Stand-in for the author's PPMAEncoder.exe entropy coder, which can't be had. It compresses with
// the framework's DeflateStream instead of the original coder.
using System.IO;
using System.IO.Compression;

namespace PPMAEncoder
{
    class Program
    {
        /// <summary>
        /// PPMAEncoder.exe &lt;file&gt; compresses the file into &lt;file&gt;Zipped, the name
        /// that JPEGEnhancer reads back.
        /// </summary>
        static void Main(string[] args)
        {
            using (FileStream input = new FileStream(args[0], FileMode.Open))
            using (FileStream output = new FileStream(args[0] + "Zipped", FileMode.Create))
            using (DeflateStream deflate = new DeflateStream(output, CompressionMode.Compress))
            {
                input.CopyTo(deflate);
            }
        }
    }
}
