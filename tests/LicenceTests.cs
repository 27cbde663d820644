/*
 * Runs the licence check, and the features behind it, through SqlClient against a SqlServerStandIn
 * over a new temporary SQLite file, then inspects that file directly. Start builds PelraNia.sql,
 * stores a licence code that is not a valid key plus three month codes, and returns a connection
 * string for the listener's port. The code under test reports licence failures on the console, so
 * each test instance captures console output and asserts on that text together with the rows and
 * tables left in the SQLite file.
 */
using System;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using BriviTec;
using PelraNiaLicenseValidation;
using SolmeVex;
using SqlServer;
using Xunit;

namespace PelraNia.Tests
{
    /// <summary>The licence check on the SQL Server stand-in, and the jobs that stand behind it.</summary>
    public class LicenceTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder, database
        /// file and marksheet folders.
        /// </summary>
        readonly string _file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "pelrania.db");
        readonly StringWriter _output = new StringWriter();
        int _port;

        public LicenceTests()
        {
            // With empty input, any console read ends at once instead of waiting for a user.
            Console.SetIn(new StringReader(""));
            Console.SetOut(_output);
        }

        /// <summary>Starts the stand-in over a new SQLite file; with the schema, the licence rows hold a code that is no key.</summary>
        string Start(bool withSchema = true)
        {
            using (var conn = new SQLiteConnection("Data Source=" + _file))
            {
                conn.Open();
                if (withSchema)
                {
                    new SQLiteCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PelraNia.sql")), conn).ExecuteNonQuery();
                    foreach (var (item, description) in new[] { ("LicensedTo", "Tried As A New User"), ("LicenseCode", "NOT-A-KEY"), ("LicensedPeriod", "12"), ("LicensedUsers", "5") })
                    {
                        var insert = new SQLiteCommand("INSERT INTO FLXPROFILE (ITEM, DESCRIPTION) VALUES (@item, @description)", conn);
                        insert.Parameters.AddWithValue("@item", item);
                        insert.Parameters.AddWithValue("@description", description);
                        insert.ExecuteNonQuery();
                    }
                    foreach (string month in new[] { "202601", "202602", "202603" })
                    {
                        var insert = new SQLiteCommand("INSERT INTO documentbatches (monthcode) VALUES (@month)", conn);
                        insert.Parameters.AddWithValue("@month", month);
                        insert.ExecuteNonQuery();
                    }
                }
            }
            // Port 0 takes a free port, and each test starts its own listener over its own file.
            _port = new SqlServerStandIn(0, _file).Port;
            // The user and password are not checked by the server, so any values pass the login.
            return "Data Source=127.0.0.1," + _port + ";Initial Catalog=PelraNia;User ID=sa;Password=any";
        }

        long Scalar(string sql)
        {
            using var conn = new SQLiteConnection("Data Source=" + _file);
            conn.Open();
            // System.Data.SQLite returns COUNT(*) as a long, which this cast relies on.
            return (long)new SQLiteCommand(sql, conn).ExecuteScalar();
        }

        [Fact]
        public void LicenceWithACodeThatIsNoKeyFails()
        {
            Assert.False(new LicenseValidation(Start()).IsValidLicense());

            Assert.Contains("Invalid License Key NOT-A-KEY", _output.ToString());
        }

        [Fact]
        public void LicenceWithoutItsTablesFailsWithTheError()
        {
            // Without the schema, SQLite's error text goes back through the server's error token
            // and is printed by the licence check.
            Assert.False(new LicenseValidation(Start(withSchema: false)).IsValidLicense());

            Assert.Contains("Error SQL logic error", _output.ToString());
            Assert.Contains("no such table: FLXPROFILE", _output.ToString());
        }

        [Fact]
        public void PelraniaBdvrRefusesCommandsBehindTheLicence()
        {
            // The refused command comes back quoted in brackets at the end of the result, and the
            // table must not exist afterwards.
            string result = new PelraniaBdvr(Start(), "STANDARD").BDVRCommandExecution("CREATE TABLE BEHIND (A INT)");

            Assert.EndsWith("[CREATE TABLE BEHIND (A INT)]", result);
            Assert.Contains("Your PelraNia License Failed the test", _output.ToString());
            Assert.Equal(0, Scalar("SELECT COUNT(*) FROM sqlite_master WHERE name = 'BEHIND'"));
        }

        [Fact]
        public void FlxDocumentsTablesCreatesNoDocTableBehindTheLicence()
        {
            var tables = new FlxDocumentsTables(Start(), "STANDARD");

            // Record.Exception swallows whatever the call throws, so only the absence of any DOC_
            // table is asserted.
            Record.Exception(() => tables.FlxDocTable_Create_DocTable("QUESTION"));

            Assert.Equal(0, Scalar("SELECT COUNT(*) FROM sqlite_master WHERE name GLOB 'DOC_*'"));
        }

        int OpenConnectionsToTheStandIn()
        {
            // This counts client-side ends of established connections to the server's port, which
            // are the connections SqlClient holds open.
            return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections().Count(c => c.RemoteEndPoint.Port == _port && c.State == TcpState.Established);
        }

        [Fact]
        public void FlxDocumentsTablesGivesBackTheConnectionsItOpensBeforeTheRefusal()
        {
            string cs = Start();
            var tables = new FlxDocumentsTables(cs, "STANDARD");
            // Clearing the pool closes idle pooled connections, so the baseline counts only
            // connections the constructor keeps open.
            SqlConnection.ClearPool(new SqlConnection(cs));
            int open = OpenConnectionsToTheStandIn();

            Assert.IsType<ArgumentException>(Record.Exception(() => tables.FlxDocTable_Create_DocTable("QUESTION")));
            Assert.IsType<ArgumentException>(Record.Exception(() => tables.FlxDocTable_AddValues("QUESTION")));
            Assert.IsType<ArgumentException>(Record.Exception(() => tables.FlxDocTable_AddValues_History("QUESTION")));
            Assert.IsType<ArgumentException>(Record.Exception(() => tables.flxDocTable_PivotSql("SELECT VALUENAME, BALANCE FROM DOCSDETAILS")));
            // After the four refusals and a second pool clear, no more connections may remain than
            // at the baseline, so each method must close what it opened before throwing.
            SqlConnection.ClearPool(new SqlConnection(cs));

            Assert.InRange(OpenConnectionsToTheStandIn(), 0, open);
        }

        [Fact]
        public void PostQuestionToPelraniaReturnsTheErrorOfEachValue()
        {
            var document = new SingleDocument { DOCNO = "Q1", DOCCODE = "QUESTION", Question = "What is 2+2?" };

            string result = new UniverseDataEntry(Start()).PostQuestionToPelrania(document);

            Assert.StartsWith("Started Bdvr: ", result);
            // Split gives one more part than there are separators, so 9 parts mean the
            // initialization-string error appears 8 times, once for each value posted.
            Assert.Equal(8, result.Split("Format of the initialization string does not conform to specification").Length - 1);
        }

        /// <summary>Runs Main with the connection string; SolmeVexApiSettings.json names Marksheets/Source and Marksheets/Processed in the working folder.</summary>
        void RunTheProgramInTheDatabaseFolder(string cs)
        {
            string working = Environment.CurrentDirectory;
            // The settings file names relative folders, so Main runs with the database folder as
            // the current directory, and finally restores the old one even when Main throws.
            Environment.CurrentDirectory = Path.GetDirectoryName(_file);
            try
            {
                // Main takes a string array, so the arguments array is wrapped as the single
                // element of the invoke arguments.
                typeof(ReadMarksheet).Assembly.EntryPoint.Invoke(null, new object[] { new[] { cs } });
            }
            finally
            {
                Environment.CurrentDirectory = working;
            }
        }

        [Fact]
        public void TheProgramMovesEachMarksheetOfItsSettingsFoldersAndInsertsNoRowBehindTheLicence()
        {
            string cs = Start();
            using (var conn = new SQLiteConnection("Data Source=" + _file))
            {
                conn.Open();
                // This table exists only so that a count of zero shows the refused licence stopped
                // every insert.
                new SQLiteCommand("CREATE TABLE MarksheetReferenceQuestionsResult (Basename TEXT, Docno TEXT)", conn).ExecuteNonQuery();
            }
            string source = Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(_file), "Marksheets/Source")).FullName;
            string processed = Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(_file), "Marksheets/Processed")).FullName;
            string[] marksheet = { "{\"basename\":\"b\"}", "{\"docno\":\"Q1\",\"result\":\"PASS\"}", "{\"docno\":\"Q2\",\"result\":\"FAIL\"}", "{\"percentagepass\":\"50\"}" };
            File.WriteAllLines(Path.Combine(source, "m1.txt"), marksheet);
            File.WriteAllLines(Path.Combine(source, "m2.txt"), marksheet);
            // An existing file of the same name in Processed is replaced by the moved marksheet,
            // as the next asserts check.
            File.WriteAllText(Path.Combine(processed, "m1.txt"), "an older m1");

            RunTheProgramInTheDatabaseFolder(cs);

            Assert.Empty(Directory.GetFiles(source));
            Assert.Equal(marksheet, File.ReadAllLines(Path.Combine(processed, "m1.txt")));
            Assert.True(File.Exists(Path.Combine(processed, "m2.txt")));
            Assert.Equal(0, Scalar("SELECT COUNT(*) FROM MarksheetReferenceQuestionsResult"));
            Assert.Contains("Invalid License Key NOT-A-KEY", _output.ToString());
        }

        [Fact]
        public void TheProgramLeavesAnEmptyMarksheetInItsSourceFolderAndGoesOn()
        {
            string cs = Start();
            string folder = Path.GetDirectoryName(_file);
            string source = Directory.CreateDirectory(Path.Combine(folder, "Marksheets/Source")).FullName;
            // The empty marksheet must stay in Source while m1 is still processed, showing that
            // one bad file does not stop the run.
            File.WriteAllText(Path.Combine(source, "empty.txt"), "");
            File.WriteAllLines(Path.Combine(source, "m1.txt"), new[] { "{\"basename\":\"b\"}", "{\"percentagepass\":\"50\"}" });

            RunTheProgramInTheDatabaseFolder(cs);

            Assert.Equal(new[] { Path.Combine(source, "empty.txt") }, Directory.GetFiles(source));
            Assert.True(File.Exists(Path.Combine(folder, "Marksheets/Processed/m1.txt")));
            // Single requires exactly one insert log file in the folder.
            Assert.Contains("Update Utility", File.ReadAllText(Directory.GetFiles(folder, "*_InsertIntoMarksheetTable.txt").Single()));
        }
    }
}
