/*
 * Compresses byte arrays or memory streams into gzip byte arrays, and decompresses a gzip memory
 * stream into a new one, using SharpZipLib. Each method returns null for null or empty input and
 * also for any exception, so a null result covers both cases.
 */
using System.IO;
using ICSharpCode.SharpZipLib.GZip;

namespace WebScada
{
    public sealed  class GZip
    {
        /// <summary>
        /// Uses compression level 1, the fastest setting, which trades output size for speed.
        /// </summary>
        public static byte[] GZipBytes(byte[] inputbytes)
        {
            if (inputbytes != null && inputbytes.Length > 0)
            {
                try
                {
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        using (GZipOutputStream gZipOutputStream = new GZipOutputStream(memoryStream))
                        {
                            gZipOutputStream.SetLevel(1);
                            gZipOutputStream.Write(inputbytes,0, inputbytes.Length);
                            // Finish writes the gzip trailer without closing memoryStream, so the
                            // result is read back here, inside the using blocks, before the gzip
                            // stream is disposed.
                            gZipOutputStream.Finish();
                            if (memoryStream.Length > 0)
                            {
                                byte[] buffer = new byte[memoryStream.Length];
                                memoryStream.Seek(0, SeekOrigin.Begin);
                                memoryStream.Read(buffer, 0, (int)memoryStream.Length);
                                return buffer;
                            }
                        }
                    }
                }
                catch
                {

                    return null;

                }

            }
            return null;
        }

        /// <summary>
        /// Rewinds the input before reading, so the whole stream is compressed whatever its
        /// position; it is copied in 2048-byte chunks at the default level.
        /// </summary>
        public static byte[] GZipStream(MemoryStream input)
        {
            if (input != null && input.Length>0)
            {
                try
                {
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        using (GZipOutputStream gZipOutputStream = new GZipOutputStream(memoryStream))
                        {
                            byte[] buffer = new byte[2048];
                            if (input.Position > 0)
                            input.Seek(0, SeekOrigin.Begin);
                            while (true)
                            {
                                int count = input.Read(buffer, 0, buffer.Length);
                                if (count <= 0)
                                {
                                    break;
                                }
                                gZipOutputStream.Write(buffer, 0, count);
                            }
                            gZipOutputStream.Finish();
                            if (memoryStream.Length > 0)
                            {
                                memoryStream.Seek(0, SeekOrigin.Begin);
                                byte[] outdatas = new byte[memoryStream.Length];
                                memoryStream.Read(outdatas, 0, (int)memoryStream.Length);
                                return outdatas;
                            }
                        }
                    }
                }
                catch
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads from the input's current position without rewinding it. The returned stream
        /// belongs to the caller, and corrupt data yields null rather than partial output.
        /// </summary>
        public static MemoryStream UnGZip(MemoryStream input)
        {
            if (input != null && input.Length > 0)
            {
                try
                {
                    using (GZipInputStream gZipInputStream = new GZipInputStream(input))
                    {
                        MemoryStream memoryStream = new MemoryStream();
                        byte[] buffer = new byte[2048];
                        while (true)
                        {
                            int count = gZipInputStream.Read(buffer, 0, buffer.Length);
                            if (count <= 0)
                            {
                                break;
                            }
                            memoryStream.Write(buffer, 0, count);
                        }
                        // Rewound so the caller can read the decompressed bytes from the start.
                        memoryStream.Seek(0, SeekOrigin.Begin);
                        return memoryStream;
                    }
                }
                catch
                {
                    return null;
                }
            }
            return null;
        }
    }
}
