/*
 * Sample files (.cld) are gzip-compressed text. DeCompressMemoryStream inflates a whole file held
 * in memory and returns the text at position 0.
 */
using System.IO;
using System.IO.Compression;

namespace GaldeVik.GeneralService
{
    public static class DirFiles
    {
        public static MemoryStream DeCompressMemoryStream(MemoryStream source)
        {
            source.Position = 0;
            MemoryStream result = new MemoryStream();
            using (GZipStream gzip = new GZipStream(source, CompressionMode.Decompress, true))
            {
                gzip.CopyTo(result);
            }
            result.Position = 0;
            return result;
        }
    }
}
