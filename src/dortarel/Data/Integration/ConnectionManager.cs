/*
 * Loads the integration database's connection settings and creates them on first run.
 * initConnection calls LoadConfig. LoadConfig decrypts an AES-encrypted file in the application
 * folder. When that file is missing, it asks ConnectionStringEditor for a connection string,
 * encrypts it and writes it with SaveConfig, then reads it back through ReadConfig, so both paths
 * parse the string the same way. ReadConfig splits the string into its parts, stores the result in
 * baseResult and copies the catalog into IntegrationModel.dbEntegrasyon. Any exception is shown in
 * a message box and the load returns null.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using lordetra.Data;

namespace dortarel.Data.Integration
{
    public class ConnectionManager
    {
        /// <summary>
        /// Holds the configuration built by the last successful ReadConfig. It is null until a read
        /// succeeds, and a later failed load does not reset it.
        /// </summary>
        public BaseConfiguration baseResult = null;

        /// <summary>
        /// Returns the parsed configuration, or null when loading failed. Errors are shown to the
        /// user, not thrown, so callers must check for null.
        /// </summary>
        public BaseConfiguration initConnection()
        {
                return LoadConfig();
        }

        private BaseConfiguration LoadConfig()
        {
            try
            {
                // Whether the file exists decides the path. An existing file is always decrypted
                // and never passed back to the editor.
                if (File.Exists(DataService.getAppDir() + "entegrasyon.dat"))
                {
                    return ReadConfig();
                }
                else
                {
                    // Passes default server, catalog, user and password values to
                    // ConnectionStringEditor.edit. A null or empty return leads to the exception
                    // below.
                    string str = server.ConnectionStringEditor.edit("(local)", "entegrasyon", "sa", "<db-password>");
                    if (!string.IsNullOrEmpty(str))
                    {
                        // Set here, then overwritten by ReadConfig with the catalog parsed from
                        // the saved string.
                        dortarel.Model.Integration.IntegrationModel.dbEntegrasyon = "entegrasyon";
                        SaveConfig(str);
                        // Reads back the file just written, so baseResult is built by the same
                        // decrypt-and-parse path used when the file already exists.
                        return ReadConfig();
                    }
                    throw new ApplicationException("Connection string sağlamanmamış.");
                }
            }
            catch (Exception ex)
            {
                // Catches every exception, including the one thrown above, file errors and
                // decryption errors, and reports it in a message box. The method then returns null
                // instead of throwing.
                System.Windows.Forms.MessageBox.Show("Bağlantı Sağlanamadı" + ex);
                return null;
            }


        }


        private void SaveConfig(string connectionStr)
        {
            // Uses the same getKey and getIV as ReadConfig. Changing either makes files written
            // before the change fail to decrypt and fall into LoadConfig's catch.
            byte[] bb = EncryptStringToBytes_Aes(
                connectionStr,
                getKey(),
                getIV()
            );
            File.WriteAllBytes(DataService.getAppDir() + "entegrasyon.dat", bb);
        }

        private BaseConfiguration ReadConfig()
        {
            // The whole file is one ciphertext. An empty file makes DecryptStringFromBytes_Aes
            // throw ArgumentNullException.
            byte[] data = File.ReadAllBytes(DataService.getAppDir() + "entegrasyon.dat");
            string connectionStr = DecryptStringFromBytes_Aes(
                data,
                getKey(),
                getIV()
            );

            using (var reader = new StringReader(connectionStr))
            {
                string dataSource = "";
                string catalog = "";
                string userId = "";
                string password = "";

                // Example: "Data Source=(local);Initial Catalog=entegrasyon;User ID=u;Password=p;"
                // gives four key=value segments plus an empty one after the last ';'. The empty
                // segment matches no case and is skipped.
                var lst = connectionStr.Split(';');
                foreach (string p in lst)
                {
                    var pair = p.Split('=');
                    // Keys must match exactly, including case and spaces. Unrecognised keys are
                    // ignored, and a missing key leaves its field as an empty string.
                    switch (pair[0])
                    {
                        case "Data Source":
                            dataSource = pair[1];
                            break;
                        case "Initial Catalog":
                            catalog = pair[1];
                            break;
                        case "User ID":
                            userId = pair[1];
                            break;
                        case "Password":
                            password = pair[1];
                            break;
                    }
                }
                // Keeps the shared catalog name in step with the file each time the configuration
                // is read.
                dortarel.Model.Integration.IntegrationModel.dbEntegrasyon = catalog;
                // Keeps the raw decrypted string as ConnectionString beside the parsed parts.
                baseResult = new BaseConfiguration()
                {
                    DataSource = dataSource,
                    Catalog = catalog,
                    UserId = userId,
                    Password = password,
                    ConnectionString = connectionStr
                };
            }

            return baseResult;
        }


        /// <summary>
        /// Reverses EncryptStringToBytes_Aes by reading the bytes through a decrypting CryptoStream
        /// with Aes.Create's default mode and padding. Null or empty arguments throw before any
        /// work. A wrong key or IV, or damaged data, throws during the read.
        /// </summary>
        static string DecryptStringFromBytes_Aes(byte[] cipherText, byte[] Key, byte[] IV)
        {
            if (cipherText == null || cipherText.Length == 0)
            {
                throw new ArgumentNullException("cipherText");
            }
            if (Key == null || Key.Length == 0)
            {
                throw new ArgumentNullException("Key");
            }
            if (IV == null || IV.Length == 0)
            {
                throw new ArgumentNullException("Key");
            }

            string plaintext = null;

            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                aes.IV = IV;

                ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }

            return plaintext;
        }

        /// <summary>
        /// Writes the text through a StreamWriter into an encrypting CryptoStream over a
        /// MemoryStream and returns the buffered bytes. Its default mode and padding must match the
        /// decrypt side.
        /// </summary>
        static byte[] EncryptStringToBytes_Aes(string plainText, byte[] Key, byte[] IV)
        {
            // Rejects an empty string, so an empty connection string is never saved.
            if (plainText == null || plainText.Length <= 0)
            {
                throw new ArgumentNullException("plainText");
            }
            if (Key == null || Key.Length == 0)
            {
                throw new ArgumentNullException("Key");
            }
            if (IV == null || IV.Length == 0)
            {
                throw new ArgumentNullException("Key");
            }
            byte[] encrypted;

            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                aes.IV = IV;

                ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(plainText);
                        }
                        // Taken after the StreamWriter is disposed, which closes the CryptoStream
                        // and flushes the final padded block. MemoryStream.ToArray still works on
                        // the closed stream. Reading the buffer inside the writer's using block
                        // would lose that last block.
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }
            return encrypted;
        }

        /// <summary>
        /// Returns the UTF-8 bytes of a fixed string. AES accepts only 16, 24 or 32 byte keys, so a
        /// string of another byte length makes the Aes.Key assignment throw.
        /// </summary>
        private static byte[] getKey()
        {
            try
            {
                string str = "REPLACE_ME_KEY16";
                return Encoding.UTF8.GetBytes(str);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns a new 16-byte array, the size AES requires for its IV because it equals the
        /// block size.
        /// </summary>
        private static byte[] getIV()
        {
            try
            {
                byte[] s = new byte[16];
                return s;
            }
            catch
            {
                return null;
            }
        }

    }
}
