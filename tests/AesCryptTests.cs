using System;
using System.IO;
using System.Security.Cryptography;
using Xunit;

namespace SELROTEC.ACSystem.Fxn.Util.Tests
{
    public class AesCryptTests
    {
        private static readonly byte[] Salt = { 1, 2, 3, 4, 5, 6, 7, 8 };

        private static byte[] Transform(bool encrypt, string password, byte[] iv, byte[] data)
        {
            using (AesCrypt aes = new AesCrypt())
            using (MemoryStream dest = new MemoryStream())
            {
                aes.InitializeCrypt(AesCrypt.DeriveKeyPbkdf2(password, Salt, 1000, aes.KeyBitSize / 8));
                if (encrypt)
                {
                    aes.Encrypt(iv, new MemoryStream(data), dest);
                }
                else
                {
                    aes.Decrypt(iv, new MemoryStream(data), dest);
                }
                return dest.ToArray();
            }
        }

        [Fact]
        public void EncryptThenDecrypt_GivesBackDataLongerThanTheBuffer()
        {
            byte[] data = new byte[100000];
            new Random(1).NextBytes(data);
            byte[] iv = AesCrypt.GenerateIV();

            byte[] encrypted = Transform(true, "secret", iv, data);

            Assert.Equal(data.Length + 16 - data.Length % 16, encrypted.Length);
            Assert.Equal(data, Transform(false, "secret", iv, encrypted));
        }

        [Fact]
        public void Decrypt_WithTheKeyOfAnotherPassword_DoesNotGiveTheDataBack()
        {
            byte[] data = new byte[1000];
            new Random(2).NextBytes(data);
            byte[] iv = AesCrypt.GenerateIV();
            byte[] encrypted = Transform(true, "secret", iv, data);

            byte[] decrypted = null;
            try
            {
                decrypted = Transform(false, "other", iv, encrypted);
            }
            catch (CryptographicException)
            {
            }
            Assert.NotEqual(data, decrypted);
        }
    }
}
