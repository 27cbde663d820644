/*
 * Holds the same kind of property store as the per-value AES vault, but here the whole SQLite file
 * is encrypted through the SQLite3 Multiple Ciphers provider and opened with a database password.
 * Values are read and written as plain text inside that file. Only the machine identity is
 * AES-encrypted, with a separate key, before it is compared with the stored
 * EncryptedMachineIdentity property. The constructor installs the native provider that handles the
 * Password setting, so it must run before any connection opens. Most failures come back as message
 * strings rather than exceptions.
 */
using Microsoft.Data.Sqlite;
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace LanroVio
{
    public class VaultSqliteCipher
    {
        private string _databaseFile;
        private string _appDirectory;
        private string _machineIdentity;

        public VaultSqliteCipher()
        {
            // The BIOS serial is captured once and reused by every identity check.
            _machineIdentity = new MachineIdentity().GetSerialNumberFromWin32_BIOS() + "";

            // SetProvider replaces the global SQLitePCL provider for every Microsoft.Data.Sqlite
            // connection in the process, and it runs again on each construction.
            SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_sqlite3mc());

            _appDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            // The path sits beside the entry assembly, independent of the working directory.
            _databaseFile = _appDirectory + "\\PelraniaPropertiesCypher.db";

        }


        /// <summary>
        /// Logger 
        /// </summary>
        /// <param name="logMessage"></param>
        /// <param name="processStep"></param>
        public void Log(string logMessage, string processStep = "PelraNiaProperties")
        {
            DateTime startTime = DateTime.Now;

            // Logs go to a folder relative to the working directory, named by year and unpadded
            // month, with one file per day and processStep.
            string dirName = startTime.Year + "-" + startTime.Month;
            string curDate = String.Format("{0:MM-dd-yyyy}", startTime);
            System.IO.Directory.CreateDirectory("Logs\\" + dirName);
            using (StreamWriter w = File.AppendText("Logs\\" + dirName + "\\" + "Activity" + curDate + "_" + processStep + ".txt"))
            {
                w.WriteLine("{0} | {1} | {2}",
                                    DateTime.Now.ToLongTimeString(), processStep, logMessage);
            }
        }
        /// <summary>
        /// Gets value of database property by name 
        /// </summary>
        /// <param name="PropertyName">name of proptery</param>
        /// <returns>Property Value</returns>
        public string GetPropertyValue(string PropertyName, string DatabaseEncryptionPassword)
        {
            string sql = "SELECT VALUE FROM  PELRANIA_PROPERTY WHERE NAME = @name";
            string PropertValue = "Not Found";

            // ReadWriteCreate creates an empty encrypted file when none exists, but no table is
            // created here, so reads against a fresh file return an "Error :" text.
            SqliteConnectionStringBuilder sb = new SqliteConnectionStringBuilder("Data Source=" + _databaseFile)
            {
                Mode = SqliteOpenMode.ReadWriteCreate,
                Password = DatabaseEncryptionPassword

            };


            using SqliteConnection conn = new SqliteConnection(sb.ToString());

            // Open is outside the try, so failures here propagate; the using declarations dispose
            // the connection and command when the method returns.
            conn.Open();

            using SqliteCommand command = new SqliteCommand(sql, conn);
            command.Parameters.AddWithValue("@name", PropertyName);
            command.CommandTimeout = 0;
            try
            {

                using (SqliteDataReader rd = command.ExecuteReader())
                {
                    if (rd.HasRows)
                    {
                        while (rd.Read())
                        {
                            // Nothing is decrypted here: the value is returned as stored, and with
                            // duplicate names the last row wins.
                            PropertValue = rd["VALUE"].ToString();

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Query failures come back as text beginning with "Error :".
                PropertValue = "Error :" + ex.Message;

            }

            return PropertValue;
        }
        /// <summary>
        /// Add or update property 
        /// </summary>
        public string AddOrUpdateProperty(string PropertyName, string PropertyValue, string DatabaseEncryptionPassword)
        {

            string msg = "Executed";

            string sqlDelete = "DELETE FROM PELRANIA_PROPERTY WHERE NAME=@name";
            string sqlInsert = "INSERT INTO PELRANIA_PROPERTY(NAME,VALUE,TYPE) VALUES (@name,"
                     + "@value,'General')";

            try
            {

                SqliteConnectionStringBuilder sb = new SqliteConnectionStringBuilder("Data Source=" + _databaseFile)
                {
                    Mode = SqliteOpenMode.ReadWriteCreate,
                    Password = DatabaseEncryptionPassword

                };


                using SqliteConnection conn = new SqliteConnection(sb.ToString());

                conn.Open();

                // One command serves both statements, so @name stays bound for the insert; they
                // run without a transaction, so an insert failure after the delete leaves the name
                // absent.
                using var cmd = conn.CreateCommand();
                cmd.CommandText = sqlDelete;
                cmd.Parameters.AddWithValue("@name", PropertyName.Trim());

                cmd.ExecuteNonQuery();
                Log("Executed :" + sqlDelete);

                cmd.CommandText = sqlInsert;
                // Name and value are trimmed, and TYPE is always 'General'; a logging failure is
                // also caught, so the message can report an error after a successful write.
                cmd.Parameters.AddWithValue("@value", PropertyValue.Trim());

                cmd.ExecuteNonQuery();
                Log("Executed :" + sqlInsert);

            }
            catch (Exception ex)
            {
                msg = ex.Message;

            }
            return msg;
        }


        /// <summary>
        /// Gets property file path 
        /// </summary>
        /// <returns>properties database file path </returns>
        public string GetPropertiesFile()
        {
            string fpath = "";
            try
            {

                // Returns the path or a "Not found" message, which callers can distinguish only by
                // content.
                if (File.Exists(_databaseFile))
                {
                    fpath = _databaseFile + "";
                }
                else
                {
                    fpath = "File " + _databaseFile + " Not found.";
                }
            }
            catch (Exception ex)
            {

                fpath = ex.Message;

            }
            return fpath;
        }

        public  bool IsEncryptedMachineIdentity(string DatabaseEncryptionPassword,string EightOrSixteenAlpaNumericKey)
        {
            bool bIsValidOwner = false;

            try
            {
                // Encryption is inside the try, so an invalid key length yields false instead of
                // throwing.
                string enStr = EncryptString(_machineIdentity, EightOrSixteenAlpaNumericKey);

                // The stored value is compared as stored, so it must equal this Base64 text
                // exactly; the database password and the AES key are independent of each other.
                if (GetPropertyValue("EncryptedMachineIdentity", DatabaseEncryptionPassword) == enStr)
                {
                    bIsValidOwner = true;
                }
            }
            catch
            {

                bIsValidOwner = false;
            }
            return bIsValidOwner;
        }

        public string CheckLicenseStatus(string DatabaseEncryptionPassword, string EightOrSixteenAlpaNumericKey)
        {

            string strMsg = "License Status :";

           
            strMsg += "\n License file: " + GetPropertiesFile();

            // IsEncryptedMachineIdentity catches its own errors, but the GetPropertyValue call in
            // the else branch can still throw if the connection fails to open.
            if (IsEncryptedMachineIdentity(DatabaseEncryptionPassword,EightOrSixteenAlpaNumericKey))
            {
                strMsg += "\n Licensed To: " + EncryptString(_machineIdentity, EightOrSixteenAlpaNumericKey);
            }
            else
            {
                strMsg += "\n Invalid Owner: " + GetPropertyValue("EncryptedMachineIdentity", DatabaseEncryptionPassword);
            }

            return strMsg;

        }
        public string GetEncryptedMachineIdentity(string EightOrSixteenAlpaNumericKey)
        {

            return EncryptString(_machineIdentity, EightOrSixteenAlpaNumericKey);
        }

        private string EncryptString(string plainText, string EightOrSixteenAlpaNumericKey)
        {
            byte[] iv = new byte[16];
            byte[] array;

            using (Aes aes = Aes.Create())
            {
                // The key string's UTF-8 bytes must total 16, 24 or 32, or this assignment throws.
                aes.Key = Encoding.UTF8.GetBytes(EightOrSixteenAlpaNumericKey);
                // A fixed 16-byte IV makes the output deterministic, which the equality check in
                // IsEncryptedMachineIdentity relies on.
                aes.IV = iv;

                ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream((Stream)memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter streamWriter = new StreamWriter((Stream)cryptoStream))
                        {
                            streamWriter.Write(plainText);
                        }

                        // The array is read only after the StreamWriter is disposed, which flushes
                        // the CryptoStream's final padded block; for example a 10-byte serial
                        // becomes 16 cipher bytes and 24 Base64 characters.
                        array = memoryStream.ToArray();
                    }
                }
            }

            return Convert.ToBase64String(array);
        }

        /// <summary>
        /// Decrypt string 
        /// </summary>
        /// <param name="cipherText">string</param>
        /// <returns>decrypted string</returns>
        public string DecryptString(string cipherText, string EightOrSixteenAlpaNumericEncryptionKey)
        {
            byte[] iv = new byte[16];
            // Invalid Base64 throws FormatException before any AES work; with the same fixed IV
            // and key as EncryptString this reverses it, while a wrong key normally fails the
            // padding check and throws.
            byte[] buffer = Convert.FromBase64String(cipherText);

            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(EightOrSixteenAlpaNumericEncryptionKey);
                aes.IV = iv;
                ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                using (MemoryStream memoryStream = new MemoryStream(buffer))
                {
                    using (CryptoStream cryptoStream = new CryptoStream((Stream)memoryStream, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader streamReader = new StreamReader((Stream)cryptoStream))
                        {
                            return streamReader.ReadToEnd();
                        }
                    }
                }
            }
        }
    }

   
}
