/*
 * Reads marksheet files from a configured folder, writes one database row per question through a
 * PelraniaBdvr, then runs a server-side update utility. Main loads the folder paths from
 * SolmeVexApiSettings.json beside the executable and takes the connection string from the first
 * command-line argument. QuestionFileData parses each file as JSON lines (a reference header,
 * questions, and a closing result line) into a MarksheetReferenceQuestionsResult. Its parts are
 * flattened into INSERT text with SqlText escaping, and progress and errors go to text logs
 * through Log and LogMessageOnly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using BriviTec;

namespace SolmeVex {

    class Program
    {
        static void Main(string[] args)
        {
            // The settings file is looked up in the application's base directory, while the logs
            // are written relative to the working directory.
            SolmeVexApiSettings settings = JsonConvert.DeserializeObject<SolmeVexApiSettings>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "SolmeVexApiSettings.json")));
            // args[0] must be present and is used as the connection string; Console.Read then
            // keeps the console open until input arrives.
            new ReadMarksheet(settings.MarksheetSourceFolder, settings.MarksheetProcessedFolder).InsertIntoMarksheetTable(args[0]);
            Console.Read();
        }
    }

    /// <summary>
    /// Deserialized from the first line of a marksheet file; Json.NET matches these lowercase names
    /// to JSON keys without regard to case.
    /// </summary>
    public class MarksheetReference
    {
        public string basename { get; set; }
        public string profileReferences { get; set; }
        public string profileid { get; set; }
        public string profiletype { get; set; }
        public string marksheetfile { get; set; }
        public string answersetfile { get; set; }
    }

    /// <summary>
    /// Each line after the first is read as one of these. The question, correctanswer,
    /// candidateanswer and reason fields are read but not written to the table.
    /// </summary>
    public class MarksheetQuestion
    {
        public string docno { get; set; }
        public string result { get; set; }
        public string correctoption { get; set; }
        public string candidateoption { get; set; }
        public string answer { get; set; }
        public string correctanswer { get; set; }
        public string candidateanswer { get; set; }
        public string question { get; set; }
        public string reason { get; set; }
    }

    /// <summary>
    /// Read from the last line of the file, and its values are repeated on every row inserted for
    /// that file.
    /// </summary>
    public class MarksheetResult
    {
        public string date { get; set; }
        public string percentagepass { get; set; }
        public string passes { get; set; }
        public string fails { get; set; }
        public string answers { get; set; }
    }

    public class SolmeVexApiSettings
    {
        public string MarksheetSourceFolder { get; set; }
        public string MarksheetProcessedFolder { get; set; }
    }

    public class MarksheetReferenceQuestionsResult
    {
        public MarksheetReference Reference { get; set; }
        public List<MarksheetQuestion> Questions { get; set; }
        public MarksheetResult Result { get; set; }
    }

    public class ReadMarksheet
    {
        private string _sourceFolder;
        private string _processedFolder;

        // set folders in constructor
        public ReadMarksheet(string MarksheetSourceFolder, string MarksheetProcessedFolder)
        {
            _sourceFolder = MarksheetSourceFolder;
            _processedFolder = MarksheetProcessedFolder;
        }

        // log for better understanding of file processing
        public void Log(string logMessage, string processStep)
        {
            // Folder names use the unpadded month (month 3 gives "<year>-3"), and each step gets
            // its own daily file, such as the shared Errors file for failures.
            DateTime now = DateTime.Now;
            string logFolder = now.Year.ToString() + "-" + now.Month.ToString();
            string curDate = string.Format("{0:MM-dd-yyyy}", now);
            Directory.CreateDirectory("Logs\\" + logFolder);
            using (StreamWriter w = File.AppendText("Logs\\" + logFolder + "\\Activity" + curDate + "_" + processStep + ".txt"))
            {

                w.WriteLine("{0} | {1} | {2}", DateTime.Now.ToLongTimeString(), processStep, logMessage);
            }
        }

        /// <summary>
        /// Writes to the same file Log would use, but only the message, without time or step, so
        /// each line is exactly the text passed in.
        /// </summary>
        public void LogMessageOnly(string logMessage, string processStep)
        {
            DateTime now = DateTime.Now;
            string logFolder = now.Year.ToString() + "-" + now.Month.ToString();
            string curDate = string.Format("{0:MM-dd-yyyy}", now);
            Directory.CreateDirectory("Logs\\" + logFolder);
            using (StreamWriter w = File.AppendText("Logs\\" + logFolder + "\\Activity" + curDate + "_" + processStep + ".txt"))
            {

                w.WriteLine(logMessage);
            }

        }

        /// <summary>
        /// Doubles each single quote and turns null into an empty string so a value can sit inside
        /// '...' in SQL text; "it's" becomes "it''s".
        /// </summary>
        private static string SqlText(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Returns a result whose three parts are all null when the file does not exist. Every line
        /// from the second onward, including the last, is parsed as a question, and the last line
        /// is parsed again as the result. A five-line file therefore gives four question entries
        /// and a result from line five, and an empty file throws on lines[0].
        /// </summary>
        public MarksheetReferenceQuestionsResult QuestionFileData(string MarksheetFullPathWithExt)
        {
            MarksheetReferenceQuestionsResult listResult = new MarksheetReferenceQuestionsResult();
            if (File.Exists(MarksheetFullPathWithExt))
            {
                string[] lines = System.IO.File.ReadAllLines(MarksheetFullPathWithExt);
                List<MarksheetQuestion> marksheetinformation = new List<MarksheetQuestion>();
                MarksheetReference marksheetTopProfile = JsonConvert.DeserializeObject<MarksheetReference>(lines[0]);
                for (int i = 1; i < lines.Length; i++)
                {
                    MarksheetQuestion marksheetQuestions = JsonConvert.DeserializeObject<MarksheetQuestion>(lines[i]);
                    marksheetinformation.Add(marksheetQuestions);



                }

                MarksheetResult marksheetResult = JsonConvert.DeserializeObject<MarksheetResult>(lines[lines.Length - 1]);
                listResult.Reference = marksheetTopProfile;
                listResult.Questions = marksheetinformation;
                listResult.Result = marksheetResult;
            }
            return listResult;
        }



        /// <summary>
        /// Inserts a row per question for each file in the source folder, moves each file that
        /// can be read to the processed folder, then runs the marksheet update utility once, even
        /// when the source folder is missing.
        /// </summary>
        public void InsertIntoMarksheetTable(string BDVRConnectionString)
        {
            try
            {
                Log("Started InsertIntoMarksheetTable", "InsertIntoMarksheetTable");
                PelraniaBdvr pelraniaBdvr = new PelraniaBdvr(BDVRConnectionString, "STANDARD");
                Log("BDVR Connected", "InsertIntoMarksheetTable");

                // I check if folder has been set
                if (Directory.Exists(_sourceFolder))
                {
                    // then I search for files that I want to get
                    string[] files = Directory.GetFiles(_sourceFolder);
                    Log("Files have been grabed from " + _sourceFolder, "InsertIntoMarksheetTable");

                    int intNumberFiles = 0;
                    int intNumberRecords = 0;
                    foreach (string file in files)
                    {
                        intNumberFiles = intNumberFiles + 1;
                        MarksheetReferenceQuestionsResult marksheetresults;
                        try
                        {
                            marksheetresults = QuestionFileData(file);
                        }
                        catch (Exception ex)
                        {
                            // A file that can't be read stays in the source folder, and the rest go on.
                            Log("Error " + file + " " + ex.Message, "Errors");
                            continue;
                        }
                        // Count - 1 skips the final entry, which is the result line parsed as a
                        // question; with four entries, indexes 0 to 2 are inserted.
                        for (int question = 0; question < marksheetresults.Questions.Count - 1; question++)
                        {
                            // Each row has its own try, so a failing row is logged under Errors
                            // and the loop moves on. The statement fills sixteen columns and
                            // repeats the reference and result values on every row; each value
                            // passes through SqlText because the text is not parameterized.
                            try
                            {
                                // I insert certain columns in the table
                                string sSQL = "Insert into MarksheetReferenceQuestionsResult(" +
                                "Basename, Profilereferences, Profileid, Profiletype, Marksheetfile, Answersetfile, Docno, Result, Correctoption, Candidateoption, Answer," +
                                "Date, Percentagepass, Passes, Fails, Answers" +
                                ") Values " +
                                $"('{SqlText(marksheetresults.Reference.basename)}', '{SqlText(marksheetresults.Reference.profileReferences)}', '{SqlText(marksheetresults.Reference.profileid)}', '{SqlText(marksheetresults.Reference.profiletype)}', '{SqlText(marksheetresults.Reference.marksheetfile)}', '{SqlText(marksheetresults.Reference.answersetfile)}'," +

                                $"'{SqlText(marksheetresults.Questions[question].docno)}', '{SqlText(marksheetresults.Questions[question].result)}', '{SqlText(marksheetresults.Questions[question].correctoption)}', '{SqlText(marksheetresults.Questions[question].candidateoption)}', '{SqlText(marksheetresults.Questions[question].answer)}'," +
                                $"'{SqlText(marksheetresults.Result.date)}', '{SqlText(marksheetresults.Result.percentagepass)}', '{SqlText(marksheetresults.Result.passes)}', '{SqlText(marksheetresults.Result.fails)}', '{SqlText(marksheetresults.Result.answers)}')";
                                // The count goes up before the statement runs, so a statement
                                // whose execution throws is still counted.
                                intNumberRecords = intNumberRecords + 1;
                                // The returned string is not checked; only an exception from this
                                // call reaches the catch below.
                                pelraniaBdvr.BDVRCommandExecution(sSQL);
                                // Reached only when the call did not throw, so the Executed log
                                // lists the statements sent without an exception.
                                LogMessageOnly(sSQL, "Executed");


                            }
                            catch (Exception ex)
                            {
                                Log("Error " + ex.Message, "Errors");

                            }

                        }

                        // then I set where I want to place the processed file
                        Directory.CreateDirectory(_processedFolder);
                        string targetFile = Path.Combine(_processedFolder, Path.GetFileName(file));


                        // Deleting a same-named file first lets the move go ahead, so a file
                        // delivered again replaces the earlier copy.
                        if (File.Exists(targetFile))
                        {
                            File.Delete(targetFile);
                        }


                        // Directory.Move also moves a single file, and the file is moved even when
                        // some of its rows failed to insert.
                        Directory.Move(file, targetFile);
                        Log("File moved to processed folder " + file, "InsertIntoMarksheetTable");
                    }

                    Log("Number of files processed " + intNumberFiles.ToString(), "InsertIntoMarksheetTable");
                    Log("Number of records processed " + intNumberRecords.ToString(), "InsertIntoMarksheetTable");
                }

                Log("Entire directory has been searched and processed", "InsertIntoMarksheetTable");
                // An exception above that is not caught per file or per row skips this step. Its
                // result string is only logged.
                string BdvrResults = pelraniaBdvr.BDVRUtilityExecution("flx_tility_uniquiz_marksheet_data", "DataUpdate", "STANDARD");
                Log("Update Utility <Exec dbo.flx_tility_uniquiz_marksheet_data 'DataUpdate','STANDARD'> :" + BdvrResults, "InsertIntoMarksheetTable");

            }
            catch (Exception ex)
            {
                // The same message goes to this step's log and to the shared Errors log.
                Log("Error " + ex.Message, "InsertIntoMarksheetTable");
                Log("Error " + ex.Message, "Errors");
            }
        }
    }

}
