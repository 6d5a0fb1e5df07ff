// Stand-in for the Windows Phone platform: the phone's data protection (AES-GCM under a key kept in the isolated store).
using System.IO;
using System.IO.IsolatedStorage;

namespace System.Security.Cryptography
{
    public static class ProtectedData
    {
        private const string KeyFileName = "__ProtectedDataKey";
        private const int KeySize = 32;
        private const int NonceSize = 12;
        private const int TagSize = 16;

        private static readonly object SyncRoot = new object();
        private static byte[] _key;

        /// <summary>
        /// Output is the 12 nonce bytes, the 16 tag bytes, then the ciphertext, so a 5-byte input
        /// gives 33 bytes; this layout is the stub's own, not the phone's.
        /// </summary>
        public static byte[] Protect(byte[] userData, byte[] optionalEntropy)
        {
            if (userData == null)
            {
                throw new ArgumentNullException("userData");
            }

            byte[] nonce = RandomNumberGenerator.GetBytes(NonceSize);
            byte[] tag = new byte[TagSize];
            byte[] ciphertext = new byte[userData.Length];
            using (AesGcm aes = new AesGcm(GetKey(), TagSize))
            {
                aes.Encrypt(nonce, userData, ciphertext, tag, optionalEntropy);
            }

            byte[] result = new byte[NonceSize + TagSize + ciphertext.Length];
            Buffer.BlockCopy(nonce, 0, result, 0, NonceSize);
            Buffer.BlockCopy(tag, 0, result, NonceSize, TagSize);
            Buffer.BlockCopy(ciphertext, 0, result, NonceSize + TagSize, ciphertext.Length);
            return result;
        }

        public static byte[] Unprotect(byte[] encryptedData, byte[] optionalEntropy)
        {
            if (encryptedData == null)
            {
                throw new ArgumentNullException("encryptedData");
            }
            if (encryptedData.Length < NonceSize + TagSize)
            {
                throw new CryptographicException("The data is not protected data.");
            }

            byte[] nonce = new byte[NonceSize];
            byte[] tag = new byte[TagSize];
            byte[] ciphertext = new byte[encryptedData.Length - NonceSize - TagSize];
            Buffer.BlockCopy(encryptedData, 0, nonce, 0, NonceSize);
            Buffer.BlockCopy(encryptedData, NonceSize, tag, 0, TagSize);
            Buffer.BlockCopy(encryptedData, NonceSize + TagSize, ciphertext, 0, ciphertext.Length);

            byte[] plaintext = new byte[ciphertext.Length];
            using (AesGcm aes = new AesGcm(GetKey(), TagSize))
            {
                aes.Decrypt(nonce, ciphertext, tag, plaintext, optionalEntropy);
            }
            return plaintext;
        }

        /// <summary>
        /// The key is a plain file in the application's isolated store, read or created on first
        /// use and then cached; on the phone the key is held by the system, not by a file in the
        /// app's store.
        /// </summary>
        private static byte[] GetKey()
        {
            lock (SyncRoot)
            {
                if (_key != null)
                {
                    return _key;
                }

                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (store.FileExists(KeyFileName))
                    {
                        using (IsolatedStorageFileStream stream = store.OpenFile(KeyFileName, FileMode.Open, FileAccess.Read))
                        {
                            byte[] key = new byte[KeySize];
                            stream.ReadExactly(key, 0, KeySize);
                            _key = key;
                        }
                    }
                    else
                    {
                        byte[] key = RandomNumberGenerator.GetBytes(KeySize);
                        using (IsolatedStorageFileStream stream = store.OpenFile(KeyFileName, FileMode.CreateNew, FileAccess.Write))
                        {
                            stream.Write(key, 0, KeySize);
                        }
                        _key = key;
                    }
                }
                return _key;
            }
        }
    }
}
