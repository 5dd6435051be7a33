using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace SELROTEC.ACSystem.Fxn.Util.Example
{
    /// <summary>
    /// A caller of the library: file names, gzip and AES round trips of a file, and a backup and restore of tables.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: mono SELROTEC.ACSystem.Fxn.Util.Example.exe CLIENT_CODE PASSWORD FILE [SCHEMA.TABLE ...]");
                return 2;
            }
            string clientCode = args[0];
            byte[] data = File.ReadAllBytes(args[2]);

            Console.WriteLine("zip names: {0} {1} {2} {3}",
                BinaryBackupRestoreControl.GetFxBinaryZipFileName(clientCode), BinaryBackupRestoreControl.GetFxKzBinaryZipFileName(clientCode),
                BinaryBackupRestoreControl.GetMeisterBinaryZipFileName(clientCode), BinaryBackupRestoreControl.GetMeisterKzBinaryZipFileName(clientCode));
            Console.WriteLine("xml names: {0} {1} {2} {3}",
                BinaryBackupRestoreControl.GetFxBinaryXmlFileName(clientCode), BinaryBackupRestoreControl.GetFxKzBinaryXmlFileName(clientCode),
                BinaryBackupRestoreControl.GetMeisterBinaryXmlFileName(clientCode), BinaryBackupRestoreControl.GetMeisterKzBinaryXmlFileName(clientCode));

            byte[] compressed = BytesCompression.Compress(data);
            Console.WriteLine("gzip: {0} bytes -> {1} bytes, round trip same: {2}",
                data.Length, compressed.Length, BytesCompression.Decompress(compressed).SequenceEqual(data));

            byte[] salt = new byte[16];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }
            byte[] iv = AesCrypt.GenerateIV();
            int iterations = int.Parse(CommonProtectedConfigSectionManager.GetProtectedConfigValue("Pbkdf2Iterations"));
            using (AesCrypt aes = new AesCrypt())
            using (FileStream file = File.OpenRead(args[2]))
            using (MemoryStream encrypted = new MemoryStream())
            using (MemoryStream decrypted = new MemoryStream())
            {
                aes.InitializeCrypt(AesCrypt.DeriveKeyPbkdf2(args[1], salt, iterations, aes.KeyBitSize / 8));
                aes.Encrypt(iv, file, encrypted);
                byte[] cipher = encrypted.ToArray();
                aes.Decrypt(iv, new MemoryStream(cipher), decrypted);
                Console.WriteLine("aes-256: {0} bytes -> {1} bytes, round trip same: {2}",
                    data.Length, cipher.Length, decrypted.ToArray().SequenceEqual(data));
            }

            if (args.Length > 3)
            {
                BinaryBackupTableData[] tables = args.Skip(3)
                    .Select(name => new BinaryBackupTableData(name.Split('.')[0], name.Split('.')[1])).ToArray();
                int timeout = int.Parse(CommonProtectedConfigSectionManager.GetProtectedConfigValue("CommandTimeout"));
                string zipPath = Path.GetFullPath(BinaryBackupRestoreControl.GetFxBinaryZipFileName(clientCode));
                BinaryBackupRestoreControl.ExecuteBackupCompanyDatabase(
                    tables, CommonProtectedConfigSectionManager.GetProtectedConfigValue("BackupConnectionString"), timeout, zipPath);
                Console.WriteLine("backed up {0} into {1}", string.Join(", ", args.Skip(3)), zipPath);
                BinaryBackupRestoreControl.ExecuteRestoreCompanyDatabase(
                    CommonProtectedConfigSectionManager.GetProtectedConfigValue("RestoreConnectionString"), timeout, zipPath);
                Console.WriteLine("restored {0} into the database of RestoreConnectionString", zipPath);
            }
            return 0;
        }
    }
}
