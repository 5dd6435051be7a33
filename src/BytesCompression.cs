/*
 * Gzip-compresses and decompresses whole byte arrays in memory, with each call building and
 * disposing its own streams.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace SELROTEC.ACSystem.Fxn.Util
{
    /// <summary>
    /// Byte配列を圧縮・伸長するクラス
    /// </summary>
    public static class BytesCompression
    {
        /// <summary>
        /// バイト配列のコンプレッション(圧縮)処理
        /// </summary>
        /// <param name="buffer">バイト配列</param>
        /// <returns>コンプレッション済みのバイト配列</returns>
        public static byte[] Compress(byte[] buffer)
        {
            using (var stream = new MemoryStream())
            {
                // The GZipStream must be disposed before ToArray so that the gzip trailer is
                // flushed into stream; ToArray still works after the MemoryStream is closed.
                using (var gzip = new GZipStream(stream, CompressionMode.Compress, false))
                {
                    gzip.Write(buffer, 0, buffer.Length);
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// バイト配列のデコンプレッション(伸長)処理
        /// </summary>
        /// <param name="buffer">バイト配列</param>
        /// <returns>デコンプレッション済みのバイト配列</returns>
        public static byte[] Decompress(byte[] buffer)
        {
            using (var stream = new MemoryStream(buffer))
            using (var resStream = new MemoryStream())
            {
                // leaveOpen true leaves the input stream to its own using block. Data is copied
                // out in 1024-byte pieces until Read returns 0, and input that is not gzip throws
                // InvalidDataException.
                using (var gzip = new GZipStream(stream, CompressionMode.Decompress, true))
                {
                    var tempBuf = new byte[1024];
                    int byteCount = 0;
                    while ((byteCount = gzip.Read(tempBuf, 0, tempBuf.Length)) > 0)
                    {
                        resStream.Write(tempBuf, 0, byteCount);
                    }
                }
                return resStream.ToArray();
            }
        }
    }
}
