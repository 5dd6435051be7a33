/*
 * Encrypts and decrypts streams with AES in CBC mode and PKCS7 padding, and offers static helpers
 * that derive bytes from a password with PBKDF2 and draw a random IV. A caller passes a key to
 * InitializeCrypt first, then calls Encrypt or Decrypt as often as needed, giving an IV each time.
 * The instance keeps the key and the algorithm object until Dispose, which releases the algorithm
 * and zeroes the key array.
 */
using System;
using System.Linq;
using System.Text;
using System.Security;
using System.Security.Cryptography;
using System.IO;

namespace SELROTEC.ACSystem.Fxn.Util
{
    public class AesCrypt : IDisposable
    {
        /// <summary>
        /// Null until InitializeCrypt runs; Encrypt and Decrypt dereference it, so calling either
        /// one first throws NullReferenceException.
        /// </summary>
        private SymmetricAlgorithm _alg = null;
        /// <summary>
        /// Holds the caller's array itself, not a copy, so Dispose(true) zeroes the caller's key as
        /// well.
        /// </summary>
        private byte[] _key;
        private bool _disposed;

        public AesCrypt()
            :base()
        {
            _disposed = false;
        }

        /* Garbase collector */
        ~AesCrypt()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Only the explicit Dispose path (disposing true) frees the algorithm and wipes the key;
        /// the finalizer path just marks the object disposed, because managed objects must not be
        /// touched during finalization.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_alg != null)
                    {
                        _alg.Dispose();
                        _alg = null;
                    }
                    if (_key != null)
                    {
                        Array.Clear(_key, 0, _key.Length);
                    }
                }
            }
            _disposed = true;
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Once resources are released the finalizer has nothing left to do, so it is
            // suppressed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Fixed sizes that match InitializeCrypt: 128 bits is 16 bytes for the IV and the block,
        /// and KeyBitSize 256 is 32 bytes of key.
        /// </summary>
        public int IVBitSize
        {
            get
            {
                return 128;
            }
        }

        public int KeyBitSize
        {
            get
            {
                return 256;
            }
        }

        public int BlockBitSize
        {
            get
            {
                return 128;
            }
        }

        /* Generate a Key/IV pair from a password and a salt */
        static public byte[] DeriveKeyPbkdf2(string password, byte[] salt, int iteration, int len)
        {
            // Rfc2898DeriveBytes with this constructor is PBKDF2 with HMAC-SHA1, so the same
            // password, salt and iteration count always give the same bytes; len picks how many,
            // e.g. 32 for a 256-bit key.
            using (Rfc2898DeriveBytes pwd = new Rfc2898DeriveBytes(password, salt, iteration))
            {
                return pwd.GetBytes(len);
            }
        }

        /* Create a prefiled IV */
        static public byte[] GenerateIV()
        {
            // A throwaway AES instance supplies 16 random bytes, and only its IV is kept.
            using (AesManaged aes = new AesManaged()
            {
                Mode = System.Security.Cryptography.CipherMode.CBC,
                BlockSize = 128,  // for AES
                KeySize = 256,
                Padding = PaddingMode.PKCS7,
            })
            {
                aes.GenerateIV();
                return aes.IV;
            }
        }

        /* Initialize the cipher with a key */
        public void InitializeCrypt(byte[] key)
        {
            _alg = new AesManaged()
            {
                Mode = System.Security.Cryptography.CipherMode.CBC,
                BlockSize = BlockBitSize,  // for AES
                KeySize = KeyBitSize,
                Padding = PaddingMode.PKCS7,
            };
            _key = key;
        }

        /* Perform encryption */
        public void Encrypt(byte[] iv, Stream source, Stream dest)
        {
            // Disposing the CryptoStream also closes dest, so callers cannot keep writing to that
            // stream afterwards.
            using (ICryptoTransform xfrm = _alg.CreateEncryptor(this._key, iv))
            {
                using (CryptoStream cs = new CryptoStream(dest, xfrm, CryptoStreamMode.Write))
                {
                    // Data moves in 32 KB pieces, so input of any length is encrypted without
                    // loading it whole.
                    byte[] buffer = new byte[32 * 1024];
                    try
                    {
                        while (true)
                        {
                            int cbRead = source.Read(buffer, 0, buffer.Length);
                            if (cbRead == 0) // EOF
                                break;
                            cs.Write(buffer, 0, cbRead);
                        }
                        // Writes the last block with PKCS7 padding. For example, 100 bytes in give
                        // 112 bytes out, and exactly 32 bytes in give 48, because a full padding
                        // block is added.
                        cs.FlushFinalBlock();
                    }
                    finally
                    {
                        /* Wash the buffer */
                        Array.Clear(buffer, 0, buffer.Length);
                    }
                }
            }
        }

        /* Perform decryption */
        public void Decrypt(byte[] iv, Stream source, Stream dest)
        {
            using (ICryptoTransform xfrm = _alg.CreateDecryptor(this._key, iv))
            {
                // Decryption pulls data through a read-mode CryptoStream over source, which strips
                // the padding at the end; a wrong key or IV usually shows up there as a
                // CryptographicException.
                using (CryptoStream cs = new CryptoStream(source, xfrm, CryptoStreamMode.Read))
                {
                    byte[] buffer = new byte[32 * 1024];
                    try
                    {
                        while (true)
                        {
                            int cbRead = cs.Read(buffer, 0, buffer.Length);
                            if (cbRead == 0) // EOF
                                break;
                            dest.Write(buffer, 0, cbRead);
                        }
                    }
                    finally
                    {
                        /* Wash the buffer */
                        Array.Clear(buffer, 0, buffer.Length);
                    }
                }
            }
        }
    }
}
