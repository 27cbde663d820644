/*
 * Keeps license properties in a SQLite file beside the entry assembly and protects individual
 * values with AES. The constructor fixes the machine identity and the database path once.
 * GetPropertyValue reads a row and decrypts it with the caller's key, while AddOrUpdateProperty
 * stores the value exactly as passed, so callers write text already produced by EncryptString.
 * IsEncryptedMachineIdentity and CheckLicenseStatus compare the stored EncryptedMachineIdentity
 * property with a fresh encryption of this machine's BIOS serial. Most errors come back as message
 * strings rather than exceptions.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace LanroVio
{
    public class VaultEncryptCrypto
    {
        /// <summary>
        /// The database path is built from the entry assembly's folder, so it does not depend on
        /// the working directory, unlike the log folder.
        /// </summary>
        string _databaseFile; string _appDirectory;

        string _machineIdentity;

        public VaultEncryptCrypto()
        {
            MachineIdentity objMachineIdentity = new MachineIdentity();

            // The BIOS serial is read once here, and every later identity check uses this cached
            // value.
            _machineIdentity = objMachineIdentity.GetSerialNumberFromWin32_BIOS() + "";

            _appDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            _databaseFile = _appDirectory + "\\" + "PelraniaPropertiesCrypto.db";


        }
        public  void Log(string logMessage, string processStep = "PelraNiaProperties")
        {
            DateTime startTime = DateTime.Now;

            // The folder name uses the year and the unpadded month (month 3 gives "-3"), while the
            // file name uses the padded MM-dd-yyyy form; both paths are relative to the current
            // working directory.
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
        public string GetPropertyValue(string PropertyName, string EightOrSixteenAlpaNumericKey)
        {
            string sql = "SELECT VALUE FROM  PELRANIA_PROPERTY WHERE NAME = @name";
            string PropertValue = "Not Found";

            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + _databaseFile))
            {

                // Open sits outside the try, so a connection failure propagates to the caller
                // instead of becoming an "Error :" string.
                conn.Open();

                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.Parameters.AddWithValue("@name", PropertyName);
                // Zero disables the command timeout.
                command.CommandTimeout = 0;
                try
                {

                    using (SQLiteDataReader rd = command.ExecuteReader())
                    {
                        if (rd.HasRows)
                        {
                            while (rd.Read())
                            {
                                // Each matching row is decrypted in turn, so if several rows share
                                // the name the last one wins.
                                PropertValue = DecryptString(rd["VALUE"].ToString(), EightOrSixteenAlpaNumericKey);// Decrypt Data to string

                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Query or decryption failures, such as bad Base64 or a wrong key, come back
                    // as text starting with "Error :", so callers must inspect the result rather
                    // than catch.
                    PropertValue = "Error :" + ex.Message;

                }
            }

            return PropertValue;
        }
        /// <summary>
        /// Add or update property 
        /// </summary>
        public string AddOrUpdateProperty(string PropertyName, string PropertyValue)
        {

            string msg = "Executed";

            string sqlDelete = "DELETE FROM PELRANIA_PROPERTY WHERE NAME=@name";
            string sqlInsert = "INSERT INTO PELRANIA_PROPERTY(NAME,VALUE,TYPE) VALUES (@name,"
                     + "@value,'General')";

            try
            {

                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + _databaseFile))
                {
                    conn.Open();

                    // One command serves both statements, so the @name bound for the delete stays
                    // bound for the insert; they run without a transaction, so if the insert fails
                    // after the delete, the name is left absent and only the exception message is
                    // returned.
                    var cmd = conn.CreateCommand();
                    cmd.CommandText = sqlDelete;
                    cmd.Parameters.AddWithValue("@name", PropertyName.Trim());
                 
                    cmd.ExecuteNonQuery();
                    // A logging failure also lands in the catch, so the returned message can
                    // report an error even though the database change was made.
                    Log("Executed :" + sqlDelete);

                    cmd.CommandText = sqlInsert;
                    // Only trimming is applied: the value is not encrypted here, and TYPE is
                    // always 'General'.
                    cmd.Parameters.AddWithValue("@value", PropertyValue.Trim());
            
                    cmd.ExecuteNonQuery();
                    Log("Executed :" + sqlInsert);



                }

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
               
                // The result is either the path or a message, and callers can tell them apart only
                // by content.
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

        /// <summary>
        /// Decrypt string 
        /// </summary>
        /// <param name="cipherText">string</param>
        /// <returns>decrypted string</returns>
        public string DecryptString(string cipherText,string EightOrSixteenAlpaNumericEncryptionKey)
        {
            // Uses the same fixed IV and UTF-8 key bytes as EncryptString; invalid Base64 throws
            // FormatException before any AES work, and a wrong key normally fails the padding
            // check and throws.
            byte[] iv = new byte[16];
            byte[] buffer = Convert.FromBase64String(cipherText);

            using (Aes aes = Aes.Create())
            {
                // AES accepts only 16, 24 or 32 key bytes; for example a 16-character ASCII key
                // gives AES-128, and any other byte count throws here.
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

        /// <summary>
        /// Encrypt string 
        /// </summary>
        /// <param name="plainText">string to be encrypted </param>
        /// <returns>encrypted string</returns>
        public  string EncryptString(string plainText,string EightOrSixteenAlpaNumericEncryptionKey)
        {
            // The IV is fixed, so the same text and key always give the same Base64 output, which
            // the string equality in IsEncryptedMachineIdentity relies on.
            byte[] iv = new byte[16];
            byte[] array;

            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(EightOrSixteenAlpaNumericEncryptionKey);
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

                        // ToArray comes after the StreamWriter is disposed, which closes the
                        // CryptoStream and writes the final padded block; for example a 10-byte
                        // serial becomes 16 cipher bytes, which is 24 Base64 characters.
                        array = memoryStream.ToArray();
                    }
                }
            }

            return Convert.ToBase64String(array);
        }

        public string GetEncryptedMachineIdentity(string EightOrSixteenAlpaNumericKey)
        {

            return EncryptString(_machineIdentity, EightOrSixteenAlpaNumericKey);
        }

        public bool IsEncryptedMachineIdentity(string EightOrSixteenAlpaNumericKey) {

            bool bIsValidOwner = false;

            // This call is outside the try, so an invalid key length throws out of this method and
            // out of CheckLicenseStatus.
            string enStr = GetEncryptedMachineIdentity(EightOrSixteenAlpaNumericKey);

            try
            {
                // GetPropertyValue returns the decrypted stored value, so a match requires the
                // stored VALUE to be this Base64 text encrypted once more with the same key; "Not
                // Found" and "Error :" results contain spaces and can never match Base64.
                if (GetPropertyValue("EncryptedMachineIdentity", EightOrSixteenAlpaNumericKey)== enStr)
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

        public string CheckLicenseStatus(string EightOrSixteenAlpaNumericKey)
        {

            string strMsg = "License Status :";

            MachineIdentity machineIdentity = new MachineIdentity();

            strMsg += "\n License file: " + GetPropertiesFile();

            if (IsEncryptedMachineIdentity(EightOrSixteenAlpaNumericKey))
            {
                // The success line shows the encrypted identity, not the raw serial, and the
                // failure branch shows whatever GetPropertyValue returned.
                strMsg += "\n Licensed To: " + EncryptString(_machineIdentity, EightOrSixteenAlpaNumericKey);
            }
            else
            { strMsg += "\n Invalid Owner: " +GetPropertyValue("EncryptedMachineIdentity", EightOrSixteenAlpaNumericKey);
            }

            return strMsg;

        }
    }

    
}
