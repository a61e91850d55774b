/*
 * Builds a database connection string from one of two files in the executable's directory.
 * getLocalConnectionString reads the plain-text connectionstring.txt and appends a timeout. If
 * that file is absent, it gets a string from ConnectionStringEditor, saves it to the file and
 * returns it. getLocalConnectionString_Sefimdat reads sefim.dat, decrypts it with AES using the
 * bytes from getKey and getIV, and rebuilds the string from four recognized keys. StringToBinary
 * and BinaryToString turn bytes into text of eight '0'/'1' digits per byte and back.
 */
using System;
using System.Linq;
using System.Text;

namespace dortarel.server
{
    public class ConnectionStringProvider
    {

        
     

        public static string getLocalConnectionString()
        {
            if (System.IO.File.Exists(getConnectionStringFileName()))
            {

                string[] connectionstringarray = System.IO.File.ReadAllText(getConnectionStringFileName()).Split(';');
                // Splitting on ';', appending ';' after each piece and then cutting the last
                // character gives back the file text unchanged: "a;b" splits into "a" and "b",
                // aggregates to "a;b;" and is cut back to "a;b".
                string connectionstring = connectionstringarray.Aggregate("", (current, item) => current + item + ";");
                connectionstring = connectionstring.Substring(0, connectionstring.Length - 1);
                // A trailing ';' is ensured so the timeout becomes a separate pair: "a;b" ends as
                // "a;b;Connection Timeout=1200;", while "a;b;" keeps its single separator.
                if (!connectionstring.EndsWith(";"))
                    connectionstring += ";";
                connectionstring += "Connection Timeout=1200;";
                return connectionstring;
            }
            else
            {
                // The editor's result is saved and returned as it is, without the timeout suffix
                // that the branch above adds; later calls take that branch because the file now
                // exists.
                string connectionString = ConnectionStringEditor.edit("(local)", "sefim", "sa", "CHANGE_ME");

                if (!String.IsNullOrEmpty(connectionString))
                {
                    System.IO.File.WriteAllText(getConnectionStringFileName(), connectionString);
                    return connectionString;
                }
                else
                {
                    // A null or empty result from the editor writes no file and raises an
                    // ApplicationException.
                    throw new ApplicationException("Connection string sağlamanmamış.");
                }
                
            }

        }


        public static string getLocalConnectionString_Sefimdat()
        {
            byte[] data = System.IO.File.ReadAllBytes(getSefimDatFileName());
            string connectionstring = DecryptStringFromBytes_Aes(data, getKey(), getIV());

            using (System.IO.StringReader sr = new System.IO.StringReader(connectionstring))
            {
                string Datasource = "";
                string InitialCatalog = "";
                string username = "";
                string password = "";
                string[] connectionstringarray = connectionstring.Split(';');

                // Keys must match exactly, including case and spacing, so "Server" or "data
                // source" is ignored. A key that is not found leaves an empty value in the result.
                foreach (string s in connectionstringarray)
                {
                    string[] kv = s.Split('=');
                    switch (kv[0])
                    {
                        case "Data Source":
                            Datasource = kv[1];
                            break;
                        case "Initial Catalog":
                            InitialCatalog = kv[1];
                            break;
                        case "User ID":
                            username = kv[1];
                            break;
                        case "Password":
                            password = kv[1];
                            break;
                        default:
                            break;
                    }
                }

                // Only the four recognized values survive; any other pair in the decrypted text is
                // dropped, and Persist Security Info=True is always inserted before User ID.
                return String.Format("Data Source={0};Initial Catalog={1};Persist Security Info=True;User ID={2};Password={3};", Datasource, InitialCatalog, username, password);
            }
        }


        /// <summary>
        /// An empty array is rejected with ArgumentNullException just like null. Aes.Create
        /// defaults to CBC mode with PKCS7 padding, so a wrong key or IV normally shows up as a
        /// CryptographicException when the final padding is checked.
        /// </summary>
        private static string DecryptStringFromBytes_Aes(byte[] cipherText, byte[] Key, byte[] IV)
        {
            // Check arguments.
            if (cipherText == null || cipherText.Length <= 0)
            {
                throw new ArgumentNullException("cipherText");
            }
            if (Key == null || Key.Length <= 0)
            {
                throw new ArgumentNullException("Key");
            }
            if (IV == null || IV.Length <= 0)
            {
                throw new ArgumentNullException("IV");
            }

            // Declare the string used to hold
            // the decrypted text.
            string plaintext = null;

            // Create an Aes object
            // with the specified key and IV.
            using (System.Security.Cryptography.Aes aesAlg = System.Security.Cryptography.Aes.Create())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;

                // Create a decryptor to perform the stream transform.
                System.Security.Cryptography.ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for decryption.
                using (System.IO.MemoryStream msDecrypt = new System.IO.MemoryStream(cipherText))
                {
                    using (System.Security.Cryptography.CryptoStream csDecrypt = new System.Security.Cryptography.CryptoStream(msDecrypt, decryptor, System.Security.Cryptography.CryptoStreamMode.Read))
                    {
                        using (System.IO.StreamReader srDecrypt = new System.IO.StreamReader(csDecrypt))
                        {

                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }

            return plaintext;

        }

        /// <summary>
        /// The inverse of DecryptStringFromBytes_Aes: with the same key and IV, decrypting the
        /// returned bytes yields the original text, which is written as UTF-8.
        /// </summary>
        private static byte[] EncryptStringToBytes_Aes(string plainText, byte[] Key, byte[] IV)
        {
            // Check arguments.
            if (plainText == null || plainText.Length <= 0)
            {
                throw new ArgumentNullException("plainText");
            }
            if (Key == null || Key.Length <= 0)
            {
                throw new ArgumentNullException("Key");
            }
            if (IV == null || IV.Length <= 0)
            {
                throw new ArgumentNullException("IV");
            }
            byte[] encrypted;
            // Create an Aes object
            // with the specified key and IV.
            using (System.Security.Cryptography.Aes aesAlg = System.Security.Cryptography.Aes.Create())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;

                // Create an encryptor to perform the stream transform.
                System.Security.Cryptography.ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for encryption.
                using (System.IO.MemoryStream msEncrypt = new System.IO.MemoryStream())
                {
                    using (System.Security.Cryptography.CryptoStream csEncrypt = new System.Security.Cryptography.CryptoStream(msEncrypt, encryptor, System.Security.Cryptography.CryptoStreamMode.Write))
                    {
                        using (System.IO.StreamWriter swEncrypt = new System.IO.StreamWriter(csEncrypt))
                        {

                            //Write all data to the stream.
                            swEncrypt.Write(plainText);
                        }
                        // The bytes are taken only after the StreamWriter is disposed, because
                        // that flushes the CryptoStream and writes the final padded block.
                        // MemoryStream.ToArray still works on the closed stream.
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }

            // Return the encrypted bytes from the memory stream.
            return encrypted;

        }

        private static byte[] getKey()
        {
            try
            {
                // The key is the UTF-8 encoding of this literal. Setting Aes.Key throws unless its
                // byte length is 16, 24 or 32.
                string key = "YOUR_AES_KEY_16B";
                return System.Text.Encoding.UTF8.GetBytes(key);
            }
            catch
            {
                return null;
            }
        }

        private static byte[] getIV()
        {
            try
            {
                // A new 16-byte array is returned on each call, the IV length AES requires.
                byte[] key = new byte[16];
                return key;
            }
            catch
            {
                return null;
            }
        }

        public static string StringToBinary(byte[] data)
        {
            // Each byte becomes exactly eight digits, left-padded with zeros: bytes 5 and 1 give
            // "0000010100000001".
            return string.Join("", data.Select(byt => Convert.ToString(byt, 2).PadLeft(8, '0')));
        }

        public static byte[] BinaryToString(string binary)
        {
            // Converts each 8-character slice that starts at a multiple of 8, so
            // "0000010100000001" gives bytes 5 and 1. A length not divisible by 8 makes the last
            // Substring throw, and any digit other than '0' or '1' makes Convert.ToByte throw
            // FormatException.
            return Enumerable.Range(0, binary.Length)
            .Where(x => x % 8 == 0)
            .Select(x => Convert.ToByte(binary.Substring(x, 8), 2))
            .ToArray();
        }
        
        private static string getSefimDatFileName()
        {
            string path = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);

            // GetDirectoryName usually returns no trailing separator, but a root directory keeps
            // one, so a separator is added only when missing.
            if (path.EndsWith("" + System.IO.Path.DirectorySeparatorChar) == false)
                path = path + System.IO.Path.DirectorySeparatorChar;

            string fileName = "sefim.dat";
            return path + fileName;
        }

        public static string getConnectionStringFileName()
        {

            string path = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);

            if (path.EndsWith("" + System.IO.Path.DirectorySeparatorChar) == false)
                path = path + System.IO.Path.DirectorySeparatorChar;

            string fileName = "connectionstring.txt";
            return path + fileName;
        }

    }
}
