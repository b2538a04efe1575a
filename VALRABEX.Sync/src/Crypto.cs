using System;
using System.Text;
using System.IO;



namespace VALRABEX.Sync
{
    /// <summary>
    /// Password-based AES helpers. The output is base64 of a 4-byte IV length, the IV, then the
    /// ciphertext.
    /// </summary>
    public class Crypto
    {
        /// <summary>
        /// A fixed salt means the same secret always gives the same key, so data can be decrypted
        /// later with only the secret.
        /// </summary>
        static byte[] _salt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");



        /// <summary>
        /// Rejects null and empty plain text. An empty secret is not allowed either, so a key is
        /// never derived from nothing.
        /// </summary>
        public static string EncryptStringAES(string plainText, string sharedSecret)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                throw new ArgumentNullException("plainText");
            }
            if (string.IsNullOrEmpty(sharedSecret))
            {
                throw new ArgumentNullException("sharedSecret");
            }

            string outStr = null;                       // Encrypted string to return
            System.Security.Cryptography.RijndaelManaged aesAlg = null; // RijndaelManaged object used to encrypt the data.

            try
            {
                // generate the key from the shared secret and the salt
                var key = new System.Security.Cryptography.Rfc2898DeriveBytes(sharedSecret, _salt);

                // Create a RijndaelManaged object
                aesAlg = new System.Security.Cryptography.RijndaelManaged();
                // The key size is RijndaelManaged's default, 256 bits, which gives 32 derived
                // bytes; the IV is random for each call, so equal inputs encrypt differently.
                aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);

                // Create an encryptor to perform the stream transform.
                System.Security.Cryptography.ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for encryption.
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    // prepend the IV
                    msEncrypt.Write(BitConverter.GetBytes(aesAlg.IV.Length), 0, sizeof(int));
                    // The IV length is written in machine byte order by BitConverter, and
                    // ReadByteArray reads it back the same way.
                    msEncrypt.Write(aesAlg.IV, 0, aesAlg.IV.Length);

                    using (System.Security.Cryptography.CryptoStream csEncrypt = new System.Security.Cryptography.CryptoStream(msEncrypt, encryptor, System.Security.Cryptography.CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            //Write all data to the stream.
                            swEncrypt.Write(plainText);
                        }
                    }
                    // ToArray is called only after the CryptoStream is disposed, so the final
                    // padded block has been flushed.
                    outStr = Convert.ToBase64String(msEncrypt.ToArray());
                }
            }
            finally
            {
                // Clear the RijndaelManaged object.
                if (aesAlg != null)
                    aesAlg.Clear();
            }

            // Return the encrypted bytes from the memory stream.
            return outStr;
        }

        /// <summary>
        /// Throws FormatException for bad base64 and CryptographicException for a wrong secret or
        /// damaged data, usually during padding removal.
        /// </summary>
        public static string DecryptStringAES(string cipherText, string sharedSecret)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                throw new ArgumentNullException("cipherText");
            }
            if (string.IsNullOrEmpty(sharedSecret))
            {
                throw new ArgumentNullException("sharedSecret");
            }

            // Declare the RijndaelManaged object
            // used to decrypt the data.
            System.Security.Cryptography.RijndaelManaged aesAlg = null;

            // Declare the string used to hold
            // the decrypted text.
            string plaintext = null;

            try
            {
                // generate the key from the shared secret and the salt
                var key = new System.Security.Cryptography.Rfc2898DeriveBytes(sharedSecret, _salt);

                // Create the streams used for decryption.
                using (MemoryStream msDecrypt = new MemoryStream(Convert.FromBase64String(cipherText)))
                {
                    // Create a RijndaelManaged object
                    // with the specified key and IV.
                    aesAlg = new System.Security.Cryptography.RijndaelManaged();
                    // The derived bytes must match the encryptor: same secret, same salt and same
                    // key size.
                    aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);
                    // Get the initialization vector from the encrypted stream
                    aesAlg.IV = ReadByteArray(msDecrypt);
                    // Create a decrytor to perform the stream transform.
                    System.Security.Cryptography.ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                    using (System.Security.Cryptography.CryptoStream csDecrypt = new System.Security.Cryptography.CryptoStream(msDecrypt, decryptor, System.Security.Cryptography.CryptoStreamMode.Read))
                    {

                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
            finally
            {
                // Clear the RijndaelManaged object.
                if (aesAlg != null)
                    aesAlg.Clear();
            }

            return plaintext;
        }

        /// <summary>
        /// Reads a 4-byte length prefix and then that many bytes. A single Read is enough for a
        /// MemoryStream, but a stream that returns partial reads would fail here.
        /// </summary>
        private static byte[] ReadByteArray(Stream s)
        {
            byte[] rawLength = new byte[sizeof(int)];
            if (s.Read(rawLength, 0, rawLength.Length) != rawLength.Length)
            {
                throw new SystemException("Stream did not contain properly formatted byte array");
            }

            // A negative length from damaged input makes this allocation throw OverflowException
            // before the length check.
            byte[] buffer = new byte[BitConverter.ToInt32(rawLength, 0)];
            if (s.Read(buffer, 0, buffer.Length) != buffer.Length)
            {
                throw new SystemException("Did not read byte array properly");
            }

            return buffer;
        }

        /// <summary>
        /// The application secret as shipped. The vendor's encoding of it is not in the project,
        /// so the text is handed on as it is.
        /// </summary>
        public static string Decode(byte[] data)
        {
            return Encoding.ASCII.GetString(data);
        }

    }
}
