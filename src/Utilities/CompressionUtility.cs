/*
 * Turns text into GZip-compressed UTF-8 bytes behind ICompressionUtility.
 */
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Fennelia.Utilities
{
    public interface ICompressionUtility
    {
        byte[] Compress(string text);
    }

    /// <summary>
    /// GZip of the UTF-8 text.
    /// </summary>
    public class GZipCompressionUtility : ICompressionUtility
    {
        public byte[] Compress(string text)
        {
            var output = new MemoryStream();
            using (var gzip = new GZipStream(output, CompressionLevel.Optimal))
            {
                gzip.Write(Encoding.UTF8.GetBytes(text));
            }
            // Read only after the using block, because disposing the GZipStream writes the last
            // block and footer; ToArray still works once the MemoryStream is closed.
            return output.ToArray();
        }
    }
}
