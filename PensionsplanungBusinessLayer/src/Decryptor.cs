using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Collections;

namespace Pensionsplanung.BusinessLayer
{

    public class Decryptor

    {

        /// <summary>
        /// sKey is ASCII-encoded for both key and IV, and DES needs 8 bytes, so it must be exactly
        /// 8 ASCII characters or the assignment throws. The output file is created or overwritten.
        /// </summary>
        public static void DecryptFile(string sInputFilename,
                               string sOutputFilename,
                                string sKey)
        {
            DESCryptoServiceProvider DES = new DESCryptoServiceProvider();
            //A 64 bit key and IV is required for this provider.
            //Set secret key For DES algorithm.
            DES.Key = System.Text.Encoding.ASCII.GetBytes(sKey);
            //Set initialization vector.
            DES.IV = System.Text.Encoding.ASCII.GetBytes(sKey);

            //Create a file stream to read the encrypted file back.
            using FileStream fsread = new FileStream(sInputFilename, FileMode.Open, FileAccess.Read);
            //Create a DES decryptor from the DES instance.
            ICryptoTransform desencrypt = DES.CreateDecryptor();
            //Create crypto stream set to read and do a
            //DES decryption transform on incoming bytes.
            using CryptoStream cryptostreamDecr = new CryptoStream(fsread, desencrypt, CryptoStreamMode.Read);
            //Write the decrypted contents to the output file.
            using FileStream fsDecrypted = new FileStream(sOutputFilename, FileMode.Create);
            // The whole plaintext is buffered in memory. A wrong key or corrupt data fails while
            // reading the final block, after the output file has already been created.
            byte[] bytes = ReadAllBytes(cryptostreamDecr);
            fsDecrypted.Write(bytes, 0, bytes.Length);
            fsDecrypted.Flush();
            fsDecrypted.Close();
        }

        /// <summary>
        /// Reads until Read returns 0. Only the bytes read are copied out of the reused buffer, so
        /// a short last read adds no stale bytes.
        /// </summary>
        private static byte[] ReadAllBytes(Stream input)
        {
            int read = 0;
            byte[] buffer = new byte[1024];
            ArrayList arr = new ArrayList();
            do
            {
                read = input.Read(buffer, 0, buffer.Length);
                if (read > 0)
                {
                    byte[] buffernew = new byte[read];
                    Array.Copy(buffer, buffernew, read);
                    arr.AddRange(buffernew);
                }
            } while (read != 0);
            return (byte[])arr.ToArray(typeof(byte));
        }

    }
}
