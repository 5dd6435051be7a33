using System;
using System.Text;
using Xunit;

namespace SELROTEC.ACSystem.Fxn.Util.Tests
{
    public class BytesCompressionTests
    {
        [Fact]
        public void CompressThenDecompress_GivesBackTheBytes()
        {
            byte[] data = Encoding.UTF8.GetBytes(new string('a', 5000) + "仕訳データ");

            byte[] compressed = BytesCompression.Compress(data);

            Assert.True(compressed.Length < data.Length);
            Assert.Equal(data, BytesCompression.Decompress(compressed));
        }

        [Fact]
        public void Decompress_OfBytesThatAreNotGzip_Throws()
        {
            Assert.ThrowsAny<SystemException>(() => BytesCompression.Decompress(Encoding.ASCII.GetBytes("not gzip data")));
        }
    }
}
