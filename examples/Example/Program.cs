// One short example of each part, as a caller uses it.
// Usage: dotnet run --project examples/Example -- "<PelraNia connection string>" <working folder>
using System;
using System.Data.SQLite;
using System.IO;
using BriviTec;
using LanroVio;
using Microsoft.Data.Sqlite;
using PelraNiaLicenseValidation;
using SolmeVex;

namespace Example
{
    class Program
    {
        static void Main(string[] args)
        {
            // args[0] is passed unchanged to each licence-checked class, and args[1] becomes an
            // absolute path. With fewer than two arguments, indexing args throws before any work
            // starts.
            string connectionString = args[0];
            string working = Path.GetFullPath(args[1]);
            // AppContext.BaseDirectory ends with a separator. Trimming the '/' makes appFolder +
            // "\\name" below give the folder name followed directly by a backslash and the file
            // name, which is the form the vault file paths take.
            string appFolder = AppContext.BaseDirectory.TrimEnd('/');
            // The same schema text builds both vault files, so both hold the same tables.
            string schema = File.ReadAllText(Path.Combine(appFolder, "PelraniaProperty.sql"));

            // 001: the licence check.
            Console.WriteLine("Licence valid: " + new LicenseValidation(connectionString).IsValidLicense());

            // 002: each vault's file is made from the schema when it is missing, then one property is stored and read.
            const string key = "ExampleKey16Char";
            const string password = "example-password";
            var crypto = new VaultEncryptCrypto();
            // The file is built only when it is missing, so values stored on an earlier run are
            // kept and AddOrUpdateProperty replaces them.
            if (!File.Exists(appFolder + "\\PelraniaPropertiesCrypto.db"))
            {
                using (var conn = new SQLiteConnection("Data Source=" + appFolder + "\\PelraniaPropertiesCrypto.db"))
                {
                    conn.Open();
                    new SQLiteCommand(schema, conn).ExecuteNonQuery();
                }
            }
            // This vault stores whatever string it is given, so the caller encrypts with the
            // 16-character key first, and GetPropertyValue must get the same key to give back
            // "blue".
            crypto.AddOrUpdateProperty("Colour", crypto.EncryptString("blue", key));
            Console.WriteLine("Crypto vault Colour: " + crypto.GetPropertyValue("Colour", key));
            Console.WriteLine(crypto.CheckLicenseStatus(key));

            var cipher = new VaultSqliteCipher();
            if (!File.Exists(appFolder + "\\PelraniaPropertiesCypher.db"))
            {
                // The Password keyword encrypts the whole file, so every later call on this vault
                // must pass the same password.
                using (var conn = new SqliteConnection("Data Source=" + appFolder + "\\PelraniaPropertiesCypher.db;Password=" + password))
                {
                    conn.Open();
                    new SqliteCommand(schema, conn).ExecuteNonQuery();
                }
            }
            // Unlike the crypto vault, this one takes the plain value and relies on the file's
            // password.
            cipher.AddOrUpdateProperty("Colour", "green", password);
            Console.WriteLine("Cipher vault Colour: " + cipher.GetPropertyValue("Colour", password));
            Console.WriteLine(cipher.CheckLicenseStatus(password, key));

            // 003: creating a document table, behind the licence.
            try
            {
                // The licence check runs inside this call and throws when the licence fails. The
                // catch prints the message so the profile steps below still run.
                new FlxDocumentsTables(connectionString, "STANDARD").FlxDocTable_Create_DocTable("QUESTION");
                Console.WriteLine("Document table QUESTION created");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Document table QUESTION: " + ex.Message);
            }

            // 004: one question goes into a profile's question set, an answer sheet and a marksheet.
            var universe = new Universe(working, Path.Combine(working, "question"));
            universe.SetPythonFile(Path.Combine(appFolder, "Universe.py"));
            // The question's folder is created before CreateQuestionExtract writes into it.
            Directory.CreateDirectory(Path.Combine(working, "question", "Q1"));
            var question = new SingleDocument { DOCNO = "Q1", PARTICULARS = "Sums", Question = "What is 2+2?", Option_A = "Three", Option_B = "Four", Correct_Option = "B" };
            universe.CreateQuestionExtract(new QuestionExtract { FlxData = new System.Collections.Generic.List<SingleDocument> { question } }, "Q1");
            ProfileOperation profile = universe.UniverseProfileOperation("students", "tutor", "pupil1");
            profile.CreateProfile();
            string questionSet = profile.CreateQuestionSet("set1");
            // The Create calls take bare names, while AddQuestion and AddAnswer take the file name
            // with ".txt". The answer sheet and marksheet are built from the values the earlier
            // calls returned.
            profile.AddQuestion("set1.txt", "Q1");
            string answerSheet = profile.CreateAnswerSheetForQuestionSet("answers1", questionSet);
            profile.AddAnswer("answers1.txt", "Q1", "B");
            Console.WriteLine("Marksheet: " + profile.AddMarkingScript("marks1", answerSheet));
        }
    }
}
