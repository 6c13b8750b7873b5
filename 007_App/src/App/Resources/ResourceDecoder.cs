/*
 * Turns a stored resource stream into its plain bytes. The first byte is a flag byte. The
 * remaining bytes can go through DES decryption and then Deflate decompression, in that order.
 * StringTable calls DecodeResource once to build its string data.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Reflection;

namespace App.Resources
{
    class ResourceDecoder
    {
        public ResourceDecoder()
        {
        }

        /// <summary>
        /// Bit 0 of the flag byte selects decryption and bit 1 selects decompression, and both may
        /// be set. With flag 3, for example, the payload is decrypted first and the decrypted bytes
        /// are then inflated.
        /// </summary>
        internal static Byte[] DecodeResource(Stream stream)
        {
            byte c = (byte)stream.ReadByte();
            // The buffer is sized as the stream length minus the one flag byte already read.
            var d = new byte[stream.Length - 1];
            stream.Read(d, 0, d.Length);

            // Encrypted layout: payload bytes 0 to 7 are the IV, bytes 8 to 15 are the key, and
            // the ciphertext starts at byte 16.
            if ((c & 1) != 0)
            {
                var a = new DESCryptoServiceProvider();

                var iv = new byte[8];
                Buffer.BlockCopy(d, 0, iv, 0, 8);
                a.IV = iv;

                var key = new byte[8];
                Buffer.BlockCopy(d, 8, key, 0, 8);

                bool emptyKey = true;
                foreach (var t in key) if (t != 0) { emptyKey = false; break; }
                // When the key slot holds only zero bytes, the executing assembly's public key
                // token is used as the key instead.
                if (emptyKey)
                    key = (Assembly.GetExecutingAssembly().GetName().GetPublicKeyToken());

                a.Key = key;
                d = a.CreateDecryptor().TransformFinalBlock(d, 16, d.Length - 16);
            }
            if ((c & 2) != 0)
            {
                // If decompression throws, the exception is discarded and the bytes from the
                // previous step are returned unchanged.
                try
                {
                    var m = new MemoryStream(d);
                    var d2 = new System.IO.Compression.DeflateStream(m, System.IO.Compression.CompressionMode.Decompress);
                    // Twice the compressed length is only a starting capacity, and the
                    // MemoryStream grows as needed.
                    MemoryStream o = new MemoryStream((int)m.Length * 2);
                    int num = 1000;
                    int num2;
                    byte[] array2 = new byte[num];
                    do
                    {
                        num2 = d2.Read(array2, 0, num);
                        if (num2 > 0)
                            o.Write(array2, 0, num2);
                    }
                    while (num2 >= num);
                    d = o.ToArray();
                }
                catch { }
            }
            return d;
        }
    }
}
