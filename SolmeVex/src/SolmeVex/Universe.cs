/*
 * Bridges UI callers to a Python class and reads question and library data straight from the file
 * system. Most public operations create a new PythonClassShell for each call, passing the base and
 * question directories, invoke one named Python function, and return its string result. If that
 * call fails, the operation writes the exception message to a dated log file and returns the
 * message instead. The question, library and navigation methods skip the shell and read folders
 * under the base and question directories directly. Each library and published entry is filled by
 * calling GetQuestionContent for its document number.
 */
namespace SolmeVex
{
    // This class is used obtain python class methods from UI
    public class Universe
    {

        // declaring all variable, so that it can be used anywhere in the program
        private string dbase;
        /// <summary>
        /// Question folder root, stored with forward slashes; GetQuestionContent and
        /// CreateQuestionExtract resolve document numbers beneath it, and the base directory is the
        /// root for the Universe/Libraries and Universe/published trees.
        /// </summary>
        private string spath;
        private string pythonfile = "Universe.py"; //default value
        private string pythonclass = "Universe";   //default value

        /// <summary>
        /// Both paths are stored with backslashes turned into forward slashes, and that form is
        /// what the Python shell receives as its two constructor arguments.
        /// </summary>
        public Universe(string BaseDirectory, string DataSourceDirectory)
        {
            dbase = BaseDirectory.Replace("\\", "/");
            spath = DataSourceDirectory.Replace("\\", "/");
        }

        /// <summary>
        /// The base directory is taken as the parent of the data directory, so "C:\app\question"
        /// gives a base of "C:/app" and a question path of "C:/app/question". A root directory has
        /// no parent, so GetParent returns null and construction fails.
        /// </summary>
        public Universe(string DataSourceDirectory)
        {
            dbase = System.IO.Directory.GetParent(DataSourceDirectory).FullName.Replace("\\", "/");
            spath = DataSourceDirectory.Replace("\\", "/");
        }

        /// <summary>
        /// With no arguments, the process working directory is the base and its "question"
        /// subfolder is the question path.
        /// </summary>
        public Universe()
        {
            dbase = System.IO.Directory.GetCurrentDirectory().Replace("\\", "/");
            spath = dbase + "/" + "question";
        }

        //returns true when the candidate path resolves to the base folder or a location below it
        private static bool IsInsideFolder(string baseFolder, string candidate)
        {
            // Null or empty candidates are rejected outright. An empty base folder is resolved as
            // the current directory.
            if (string.IsNullOrEmpty(candidate)) { return false; }
            var comparison = System.OperatingSystem.IsWindows() ? System.StringComparison.OrdinalIgnoreCase : System.StringComparison.Ordinal;
            // GetFullPath resolves "." and ".." segments and converts separators to the platform
            // form, so "C:/data/q/../x" becomes "C:\data\x" before it is compared. Trimming the
            // trailing separator lets "C:\data\" and "C:\data" compare equal.
            var root = System.IO.Path.TrimEndingDirectorySeparator(System.IO.Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder));
            var full = System.IO.Path.TrimEndingDirectorySeparator(System.IO.Path.GetFullPath(candidate));
            // The separator is appended to the root before the prefix test so that a sibling such
            // as "C:\data\question2" does not count as inside "C:\data\question". Comparison
            // ignores case only on Windows.
            return string.Equals(full, root, comparison) || full.StartsWith(root + System.IO.Path.DirectorySeparatorChar, comparison);
        }

        //use this only if your python file and class has a different name as mentioned in this file
        public void SetPythonFile(string MyPythonFile) { pythonfile = MyPythonFile; }
        /// <summary>
        /// These setters change only the stored names. They affect shells and ProfileOperation
        /// objects created after the call, so they must run before the operation that should use
        /// the other file or class.
        /// </summary>
        public void SetPythonClass(string MyPythonFileClass) { pythonclass = MyPythonFileClass; }

        //this starts the python shell with the universe python file and its associated base and question directory
        //-----------------------------------------------------------------------------
        private PythonClassShell StartShell()
        {
            // A new shell is built on every call, so no Python state carried by the shell object
            // is kept between operations. The two arguments are the base directory and the
            // question path, in that order.
            return new PythonClassShell(pythonfile, pythonclass, new object[] { dbase, spath });
        }

        public void Log(string logMessage, string processStep)
        {
            // The log folder and file name come from the current date in month-day-year form. Each
            // process step gets its own file per day, under a Logs folder relative to the working
            // directory.
            string cdate = string.Format("{0:MM-dd-yyyy}", System.DateTime.Now);
            //make directory only if does not exits
            System.IO.Directory.CreateDirectory(@"Logs\" + cdate);
            // CreateDirectory does nothing if the folder already exists. AppendText creates the
            // file on first use and appends on later calls, so each call adds one line of the form
            // time | step | message.
            using (System.IO.StreamWriter w = System.IO.File.AppendText(@"Logs\" + cdate + @"\Activity" + cdate + "_" + processStep + ".txt"))
            {
                w.WriteLine("{0} | {1} | {2}", System.DateTime.Now.ToLongTimeString(), processStep, logMessage);
            }
        }
        //create universe JSON
        public string CreateUniverse()
        {
            string exceptionMessage = "";
            // The Python result is returned as is. On any exception the message is logged under
            // "UniverseErrors" and returned in its place, so callers get a string either way and
            // cannot tell an error from a result by its type.
            try { return StartShell().CallFunction("CreateUniverse"); }
            catch (System.Exception ex) { exceptionMessage = ex.Message; Log(exceptionMessage, "UniverseErrors"); }
            return exceptionMessage;
        }
        public string DisplayFileContent(string filepathwithextension)
        {
            string exceptionMessage = "";
            try { return StartShell().CallFunction("DisplayFileContent", filepathwithextension); }
            catch (System.Exception ex) { exceptionMessage = ex.Message; Log(exceptionMessage, "UniverseErrors"); }
            return exceptionMessage;
        }
        public string ListFolderContent(string folder)
        {
            string exceptionMessage = "";
            try { return StartShell().CallFunction("ListFolderContent", folder); }
            catch (System.Exception ex) { exceptionMessage = ex.Message; Log(exceptionMessage, "UniverseErrors"); }
            return exceptionMessage;
        }

        public string SearchUniverse_with_answer(string referencefile,string keywords)
        {
            string exceptionMessage = "";
            // Keywords are lowercased before they reach Python. A null keywords value throws
            // inside the try, so it is logged and its message returned like any other failure.
            try { return StartShell().CallFunction("SearchUniverse_with_answer", new object[] { referencefile,keywords.ToLower() }); }
            catch (System.Exception ex) { exceptionMessage = ex.Message; Log(exceptionMessage, "UniverseErrors"); }
            return exceptionMessage;
        }

        public string SearchUniverse_no_answer(string referencefile,string keywords)
        {
            string exceptionMessage = "";
            try { return StartShell().CallFunction("SearchUniverse_no_answer", new object[] { referencefile,keywords.ToLower() }); }
            catch (System.Exception ex) { exceptionMessage = ex.Message; Log(exceptionMessage, "UniverseErrors"); }
            return exceptionMessage;
        }

        //UNIVERSE PROFILE OPERATION

        //profiletype=employees,students,schools
        //ProfileReferences= creator, author, staff, tutor, examiner,student, institutionname
        //Profileid= emailmobile,institutionname, firstname,lastname 
        public ProfileOperation UniverseProfileOperation(string Profiletype, string ProfileReferences, string Profileid)
        {
            // The profile object receives the current Python file and class names and both
            // directories. It therefore keeps the values set at this moment, not later changes.
            return new ProfileOperation(pythonfile, pythonclass, dbase, spath,Profiletype,ProfileReferences,Profileid);
        }

        public string CopyFileToDirectory(string fullfilename, string directorypath)
        {
            string exceptionMessage = "";
            try { return StartShell().CallFunction("CopyFileToDirectory",new object[]{fullfilename,directorypath}); }
            catch (System.Exception ex) { exceptionMessage = ex.Message; Log(exceptionMessage, "UniverseErrors"); }
            return exceptionMessage;
        }
        public string DeleteExistingFile(string fullfilename)
        {
            string exceptionMessage = "";
            try { return StartShell().CallFunction("DeleteExistingFile", new object[] { fullfilename }); }
            catch (System.Exception ex) { exceptionMessage = ex.Message; Log(exceptionMessage, "UniverseErrors"); }
            return exceptionMessage;
        }

        public string QuestionOrganizer_with_answer(string qnsourcefolder)
        {
            string exceptionMessage = "";
            try { return StartShell().CallFunction("QuestionOrganizer_with_answer", new object[] { qnsourcefolder }); }
            catch (System.Exception ex) { exceptionMessage = ex.Message; Log(exceptionMessage, "UniverseErrors"); }
            return exceptionMessage;
        }
        public string QuestionOrganizer_no_answer(string qnsourcefolder)
        {
            string exceptionMessage = "";
            try { return StartShell().CallFunction("QuestionOrganizer_no_answer", new object[] { qnsourcefolder }); }
            catch (System.Exception ex) { exceptionMessage = ex.Message; Log(exceptionMessage, "UniverseErrors"); }
            return exceptionMessage;
        }
        public string DisplayQuestionsFolderAsKeys_no_answer(string filecontainigqndictionarykeys)
        {
            string exceptionMessage = "";
            try { return StartShell().CallFunction("DisplayQuestionsFolderAsKeys_no_answer", new object[] { filecontainigqndictionarykeys }); }
            catch (System.Exception ex) { exceptionMessage = ex.Message; Log(exceptionMessage, "UniverseErrors"); }
            return exceptionMessage;
        }
        public string DisplayQuestionsFolderAsKeys_with_answer(string filecontainigqndictionarykeys)
        {
            string exceptionMessage = "";
            try { return StartShell().CallFunction("DisplayQuestionsFolderAsKeys_with_answer", new object[] { filecontainigqndictionarykeys }); }
            catch (System.Exception ex) { exceptionMessage = ex.Message; Log(exceptionMessage, "UniverseErrors"); }
            return exceptionMessage;
        }

        public string QuestionsListFromFolderAsKeys(string filecontainigqndictionarykeys)
        {
            string exceptionMessage = "";
            try { return StartShell().CallFunction("QuestionsListFromFolderAsKeys", new object[] { filecontainigqndictionarykeys }); }
            catch (System.Exception ex) { exceptionMessage = ex.Message; Log(exceptionMessage, "UniverseErrors"); }
            return exceptionMessage;
        }

        public string DisplayQuestionsFolderAsKeys_no_answer_one_ans(string filecontainigqndictionarykeys,string ansdocno)
        {
            string exceptionMessage = "";
            try { return StartShell().CallFunction("DisplayQuestionsFolderAsKeys_no_answer_one_ans", new object[] { filecontainigqndictionarykeys,ansdocno }); }
            catch (System.Exception ex) { exceptionMessage = ex.Message; Log(exceptionMessage, "UniverseErrors"); }
            return exceptionMessage;
        }
        public string DisplayQuestionsFolderAsKeys_with_answer_one_ans(string filecontainigqndictionarykeys,string ansdocno)
        {
            string exceptionMessage = "";
            try { return StartShell().CallFunction("DisplayQuestionsFolderAsKeys_with_answer_one_ans", new object[] { filecontainigqndictionarykeys,ansdocno }); }
            catch (System.Exception ex) { exceptionMessage = ex.Message; Log(exceptionMessage, "UniverseErrors"); }
            return exceptionMessage;
        }

        public string LibraryOrganizer(string referencefile,string keywords)
        {
            string exceptionMessage = "";
            // Unlike the two search methods, the keywords are passed without lowercasing.
            try { return StartShell().CallFunction("LibraryOrganizer", new object[] { referencefile, keywords }); }
            catch (System.Exception ex) { exceptionMessage = ex.Message; Log(exceptionMessage, "UniverseErrors"); }
            return exceptionMessage;
        }

        #region Question content and navigation

        public QuestionFolder GetQuestionContent(string QuestionDocNo)
        {

            // A null or empty document number falls back to a folder named "DEFAULT" under the
            // question path.
            if (string.IsNullOrEmpty(QuestionDocNo)) { QuestionDocNo = "DEFAULT"; }

            var QuestionDocDirectory = System.IO.Path.Combine(spath, QuestionDocNo);
            QuestionFolder MyfileContent = new QuestionFolder();

            var DefaultFlxJson = "{" +
  "\"FlxData\": [{" +
                "\"DOCNO\": \"DEFAULT\"," +
                "\"CLIENTCODE\": \"QUIZQN\"," +
                "\"CLIENTREF1\": \"DEFAULT\"," +
                "\"CLIENTREF2\": \"DEFAULT\"," +
                "\"CLIENTREF3\": \"DEFAULT\"," +
                "\"CLIENTREF4\": \"SCIENCE\"," +
                "\"CLIENTREF5\": \"BASIC\"," +
                "\"DOCCODE\": \"QUESTION\"," +
                "\"DATE\": \"2020-01-01\"," +
                "\"PARTICULARS\": \"DEFAULT\"," +
                "\"INTREF\": \"DEFAULT\"," +
                "\"Question\": \"DEFAULT\"," +
                "\"Option_A\": \"DEFAULT\"," +
                "\"Option_B\": \"DEFAULT\"," +
                "\"Option_C\": \"DEFAULT\"," +
                "\"Option_D\": \"DEFAULT\"," +
                "\"Option_E\": \"DEFAULT\"," +
                "\"Correct_Option\": \"DEFAULT\"," +
                "\"Option_Reason\": \"DEFAULT\"}]}";

            // The result is first filled with a built-in default question and placeholder image
            // and error values. Callers therefore always get a populated object, even when the
            // folder is missing or reading fails.
            MyfileContent.FlxJsonFile = Newtonsoft.Json.JsonConvert.DeserializeObject<QuestionExtract>(DefaultFlxJson);
            MyfileContent.QnImage = "Default";
            MyfileContent.AnsImage = "Default";
            MyfileContent.ErrorMessage = "No Error";
            try
            {
                // The containment check rejects document numbers that would escape the question
                // path, such as "..\other" or a rooted path. Path.Combine returns a rooted second
                // argument unchanged, so the check is what keeps the lookup inside the question
                // path.
                if (IsInsideFolder(spath, QuestionDocDirectory) && System.IO.Directory.Exists(QuestionDocDirectory))
                {
                    var allfiles = System.IO.Directory.GetFiles(QuestionDocDirectory);
                    // Files are matched by a case-insensitive "flxjsonfile" substring anywhere in
                    // the full path. If several match, each one is parsed in turn and the last in
                    // GetFiles order wins.
                    foreach (string file in allfiles)
                        if (file.ToLower().Contains("flxjsonfile"))
                        {
                            var qncontents = System.IO.File.ReadAllText(file);
                            // An empty file is skipped, which keeps the previously parsed or
                            // default content.
                            if (!string.IsNullOrEmpty(qncontents))
                            {
                                MyfileContent.FlxJsonFile = Newtonsoft.Json.JsonConvert.DeserializeObject<QuestionExtract>(qncontents);
                            }

                        }


                    foreach (string file in allfiles)
                    {
                        if (file.ToLower().Contains("qnimage"))
                        {
                            // The stored image path is everything after the first "wwwroot" in the
                            // full path, with forward slashes. For example,
                            // "C:\site\wwwroot\question\Q1\qnimage.png" becomes
                            // "/question/Q1/qnimage.png". A path without "wwwroot" has no second
                            // part, so the indexer throws and the catch below records the message.
                            MyfileContent.QnImage = file.Split("wwwroot")[1].Replace("\\", "/");
                        }
                        if (file.ToLower().Contains("ansimage"))
                        {
                            MyfileContent.AnsImage = file.Split("wwwroot")[1].Replace("\\", "/");
                        }
                    }

                }


            }
            catch (System.Exception ex)
            {
                // Fields already assigned before the failure keep their values, and only
                // ErrorMessage reports the problem.
                MyfileContent.ErrorMessage = ex.Message;
            }

            return MyfileContent;
        }

        public void CreateQuestionExtract(QuestionExtract ExtractData, string Docno)
        {
            // The extract is serialized as one JSON text. The timestamp to the second goes into
            // the file name, so each save normally produces a new file.
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(ExtractData);
            string cdate = string.Format("{0:yyyyMMddHHmmss}", System.DateTime.Now);
            //Code to update the question profile file and delete previous one.
            var filename = "FlxJsonFile_" + cdate + "_" + Docno + ".txt";

            var path = System.IO.Path.Combine(spath, Docno, filename);
            // The document folder is checked against the question path before anything is written,
            // and an invalid number throws ArgumentException. An empty Docno resolves to the
            // question path itself, which passes the check.
            if (!IsInsideFolder(spath, System.IO.Path.Combine(spath, Docno)))
            {
                throw new System.ArgumentException("Invalid document number.", nameof(Docno));
            }


            // AppendText requires the document folder to exist already. Two saves within the same
            // second target the same name and append to that file rather than creating a new one.
            using (System.IO.StreamWriter w = System.IO.File.AppendText(path))
            {
                w.WriteLine(json);
            }

            if (System.IO.File.Exists(path))
            {
                // After the write, every other flxjsonfile in the folder is deleted by comparing
                // names without extension. Only the newest extract remains for GetQuestionContent
                // to read.
                var allfiles = System.IO.Directory.GetFiles(System.IO.Path.Combine(spath, Docno));

                foreach (string file in allfiles)
                    if (file.ToLower().Contains("flxjsonfile"))
                    {
                        if (System.IO.Path.GetFileNameWithoutExtension(file) != System.IO.Path.GetFileNameWithoutExtension(filename))
                        {
                            System.IO.File.Delete(file);
                        }

                    }

            }

        }




        public System.Collections.Generic.List<LibraryFile> GetLibraryFilesContent(string LibraryFileNameContains, string SelectedSyllabus = null)
        {

            // The published root is the base directory plus Universe/published.
            var PublishDirectory = System.IO.Path.Combine(dbase, "Universe", "published");
            LibraryContent MyContent = new LibraryContent();
            MyContent.Docno = "Default";
            MyContent.Particulars = "Default";
            MyContent.PublishDirectory = PublishDirectory;
            // The first list entry is always a "Default" library whose single question comes from
            // a folder named "Default". If that folder is absent, GetQuestionContent returns its
            // built-in default. Callers can rely on at least one entry.
            MyContent.QuestionFolderContent = GetQuestionContent("Default");
            System.Collections.Generic.List<LibraryContent> MyListContent = new System.Collections.Generic.List<LibraryContent>();
            MyListContent.Add(MyContent);

            LibraryFile MyfileContent = new LibraryFile();
            MyfileContent.LibraryFileName = "Default";
            MyfileContent.QuestionList = MyListContent;
            MyfileContent.Library = PublishDirectory;
            MyfileContent.PublishDirectory = PublishDirectory;
            System.Collections.Generic.List<LibraryFile> MyListLibraryFile = new System.Collections.Generic.List<LibraryFile>();
            MyListLibraryFile.Add(MyfileContent);

            // Without a Universe/Libraries folder, only the default entry is returned.
            if (System.IO.Directory.Exists(System.IO.Path.Combine(dbase, "Universe", "Libraries")))
            {
                var allfiles = System.IO.Directory.GetFiles(System.IO.Path.Combine(dbase, "Universe", "Libraries"));

                foreach (string file in allfiles)
                    try
                    {
                        // The filter is case-insensitive and is applied to the full path,
                        // including its directories. An empty filter matches every file, and a
                        // null filter throws here, so each file is logged and skipped.
                        if (file.ToLower().Contains(LibraryFileNameContains.ToLower()))
                        {
                            var flxSplitlines = System.IO.File.ReadLines(file);
                            LibraryFile MylibContent = new LibraryFile();
                            MylibContent.LibraryFileName = System.IO.Path.GetFileNameWithoutExtension(file);
                            MylibContent.LibraryDirectory = System.IO.Path.GetDirectoryName(file);
                            string libfromfile = System.IO.Path.GetDirectoryName(file).Replace("//", ".").Replace("/", ".").Replace(@"\\", ".").Replace(@"\", ".");
                            // The directory path becomes dotted and its first three characters are
                            // dropped. For example, "C:\app\Universe\Libraries" becomes
                            // "C:.app.Universe.Libraries" and then "app.Universe.Libraries". A
                            // shorter path throws, and the outer catch logs the whole file.
                            MylibContent.Library = libfromfile.Substring(3, libfromfile.Length - 3);
                            System.Collections.Generic.List<LibraryContent> MylistlibContent = new System.Collections.Generic.List<LibraryContent>();
                            foreach (var line in flxSplitlines)
                            {
                                try
                                {
                                    LibraryContent MylibList = new LibraryContent();
                                    // Each line is split on the three-character sequence quote,
                                    // comma, quote. The line ("Q12","Cells and tissues","BASIC")
                                    // gives "Q12" as the document number, "Cells and tissues" as
                                    // the particulars and "BASIC" as the syllabus once brackets
                                    // and quotes are stripped. A line with fewer than two parts
                                    // throws and is skipped.
                                    MylibList.Particulars = line.Split("\",\"")[1].Replace(")", "").Replace("(", "").Replace("\"", "").Trim();
                                    var QnDocno = line.Split("\",\"")[0].Replace("(", "").Replace("\"", "").Trim();
                                    MylibList.Docno = QnDocno;
                                    //if selected syllabus is nothing retrieve all content
                                    if (string.IsNullOrEmpty(SelectedSyllabus))
                                    { MylibList.QuestionFolderContent = GetQuestionContent(QnDocno); }
                                    else
                                    {
                                        // The syllabus is read only when a filter is given, and
                                        // the match ignores case and surrounding spaces. A line
                                        // without a third part throws and is logged. When the
                                        // syllabus does not match, the entry is still added, but
                                        // this method leaves its question content unset.
                                        var cliref5 = line.Split("\",\"")[2].Replace("(", "").Replace("\"", "").Replace(")", "").Trim();
                                        if (cliref5.ToLower().Trim() == SelectedSyllabus.ToLower().Trim()) { MylibList.QuestionFolderContent = GetQuestionContent(QnDocno); }
                                    }

                                    // Dots in the library file name become directory levels under
                                    // the published root. A file named "Science.Biology" maps to
                                    // published\Science\Biology.
                                    MylibList.PublishDirectory = System.IO.Path.Combine(PublishDirectory, System.IO.Path.GetFileNameWithoutExtension(file).Replace(".", System.IO.Path.DirectorySeparatorChar.ToString()));
                                    MylistlibContent.Add(MylibList);
                                }
                                catch (System.Exception ex)
                                {
                                    // A failure on one line is logged with the line text, and the
                                    // loop continues with the next line, so one bad line does not
                                    // drop the rest of the library.
                                    Log($"Error on line {line} [{ex.Message}]", "GetLibraryFilesContent");
                                }


                            }
                            MylibContent.QuestionList = MylistlibContent;
                            MyListLibraryFile.Add(MylibContent);

                        }

                    }
                    catch (System.Exception ex)
                    {
                        // A failure outside the line loop, such as in the library name step, drops
                        // that library file, logs its path, and continues with the next file.
                        Log($"Error on line {file} [{ex.Message}]", "GetLibraryFilesContent");
                    }
            }

            return MyListLibraryFile;
        }

        public System.Collections.Generic.List<LibraryFile> GetPublishedFilesContent(string PublishDirOrFile)
        {
            var PublishDirectory = System.IO.Path.Combine(dbase, "Universe", "published");
            LibraryContent MyContent = new LibraryContent();
            MyContent.Docno = "Default";
            MyContent.Particulars = "Default";
            MyContent.PublishDirectory = PublishDirectory;
            MyContent.QuestionFolderContent = GetQuestionContent("Default");
            System.Collections.Generic.List<LibraryContent> MyListContent = new System.Collections.Generic.List<LibraryContent>();
            MyListContent.Add(MyContent);

            LibraryFile MyfileContent = new LibraryFile();
            MyfileContent.LibraryFileName = "Default";
            MyfileContent.QuestionList = MyListContent;
            MyfileContent.Library = PublishDirectory;
            MyfileContent.PublishDirectory = PublishDirectory;
            System.Collections.Generic.List<LibraryFile> MyListLibraryFile = new System.Collections.Generic.List<LibraryFile>();
            MyListLibraryFile.Add(MyfileContent);

            // The caller's path must resolve inside the published root; otherwise, only the
            // default entry is returned. A path is either a directory or a file, so at most one of
            // the two branches below runs.
            bool publishPathAllowed = IsInsideFolder(PublishDirectory, PublishDirOrFile);

            // These blank lines lie between the condition and its opening brace. The block still
            // belongs to the if.
            if (publishPathAllowed && System.IO.Directory.Exists(PublishDirOrFile))


            {
                // Every file in every subfolder is read, and each one becomes a separate library
                // entry.
                var allfiles = System.IO.Directory.GetFiles(PublishDirOrFile, "*.*", System.IO.SearchOption.AllDirectories);

                foreach (string file in allfiles)
                    if (System.IO.File.Exists(file))
                    {

                        var flxSplitlines = System.IO.File.ReadLines(file);
                        LibraryFile MylibContent = new LibraryFile();
                        MylibContent.LibraryFileName = System.IO.Path.GetFileNameWithoutExtension(file);
                        MylibContent.LibraryDirectory = System.IO.Path.GetDirectoryName(file);

                        string libfromfile = System.IO.Path.GetDirectoryName(file).Replace("//", ".").Replace("/", ".").Replace(@"\\", ".").Replace(@"\", ".");
                        // The same dotted name with its first three characters dropped is used as
                        // for library files. No try surrounds this method, so a failure here
                        // propagates to the caller.
                        MylibContent.Library = libfromfile.Substring(3, libfromfile.Length - 3);
                        System.Collections.Generic.List<LibraryContent> MylistlibContent = new System.Collections.Generic.List<LibraryContent>();
                        foreach (var line in flxSplitlines)
                        {
                            LibraryContent MylibList = new LibraryContent();
                            // Published lines are split on colons. The line {"Q12": "Cells and
                            // tissues"} gives "Q12" and "Cells and tissues" once braces and quotes
                            // are removed. Particulars containing a colon keep only the text
                            // before it, and a line without a colon throws to the caller.
                            MylibList.Particulars = line.Split(":")[1].Replace("{", "").Replace("}", "").Replace("\"", "").Trim();
                            var QnDocno = line.Split(":")[0].Replace("{", "").Replace("\"", "").Trim();

                            MylibList.Docno = QnDocno;
                            MylibList.QuestionFolderContent = GetQuestionContent(QnDocno);

                            MylibList.PublishDirectory = System.IO.Path.GetDirectoryName(file);
                            MylistlibContent.Add(MylibList);
                        }
                        MylibContent.QuestionList = MylistlibContent;
                        MyListLibraryFile.Add(MylibContent);

                    }
            }

            // When a single file is given, it becomes one library entry, with each question's
            // publish directory set to the file's folder. LibraryDirectory and Library are not set
            // in this case.
            if (publishPathAllowed && System.IO.File.Exists(PublishDirOrFile))


            {


                // ReadLines reads the file lazily while the loop runs, so a file removed or locked
                // mid-read raises from inside the loop.
                var flxSplitlines = System.IO.File.ReadLines(PublishDirOrFile);
                LibraryFile MylibContent = new LibraryFile();
                MylibContent.LibraryFileName = System.IO.Path.GetFileNameWithoutExtension(PublishDirOrFile);

                System.Collections.Generic.List<LibraryContent> MylistlibContent = new System.Collections.Generic.List<LibraryContent>();
                foreach (var line in flxSplitlines)
                {
                    LibraryContent MylibList = new LibraryContent();
                    MylibList.Particulars = line.Split(":")[1].Replace("{", "").Replace("}", "").Replace("\"", "").Trim();
                    var QnDocno = line.Split(":")[0].Replace("{", "").Replace("\"", "").Trim();

                    MylibList.Docno = QnDocno;
                    MylibList.QuestionFolderContent = GetQuestionContent(QnDocno);

                    MylibList.PublishDirectory = System.IO.Path.GetDirectoryName(PublishDirOrFile);
                    MylistlibContent.Add(MylibList);

                }
                MylibContent.QuestionList = MylistlibContent;
                MyListLibraryFile.Add(MylibContent);

            }

            return MyListLibraryFile;
        }


        public NavigationModel GetNavigationModel(string PublishDirOrFile, string LibraryFileNameContains, string SelectedSyllabus = null)
        {
            //To get the Library file names to mange profiles
            LibraryFile DefaultFile = new LibraryFile();
            // The navigation list of library names always starts with a "Default" entry holding
            // one "Default" question, with no question content loaded.
            DefaultFile.LibraryFileName = "Default";
            LibraryContent topFile = new LibraryContent();
            topFile.Docno = "Default";
            topFile.Particulars = "Default";
            System.Collections.Generic.List<LibraryContent> MyListtopFile = new System.Collections.Generic.List<LibraryContent>();
            MyListtopFile.Add(topFile);
            DefaultFile.QuestionList = MyListtopFile;


            System.Collections.Generic.List<LibraryFile> TLibraryFileNames = new System.Collections.Generic.List<LibraryFile>();
            TLibraryFileNames.Add(DefaultFile);

            var PublishDirectory = System.IO.Path.Combine(dbase, "Universe", "published");
            if (System.IO.Directory.Exists(System.IO.Path.Combine(dbase, "Universe", "Libraries")))
            {
                var allLibfiles = System.IO.Directory.GetFiles(System.IO.Path.Combine(dbase, "Universe", "Libraries"));

                foreach (string file in allLibfiles)
                {
                    LibraryFile MylibContent = new LibraryFile();
                    MylibContent.LibraryFileName = System.IO.Path.GetFileNameWithoutExtension(file);
                    MylibContent.LibraryDirectory = file;

                    // LibraryDirectory here holds the full file path, not the folder as in
                    // GetLibraryFilesContent. The publish folder is derived in the same way, with
                    // dots becoming directory levels.
                    MylibContent.PublishDirectory = System.IO.Path.Combine(PublishDirectory, MylibContent.LibraryFileName.Replace(".", System.IO.Path.DirectorySeparatorChar.ToString()));
                    TLibraryFileNames.Add(MylibContent);
                }
            }



            NavigationModel thenavModel = new NavigationModel();
            // Both content lists are built independently. Each carries its own default first
            // entry, and every listed question triggers a separate folder read through
            // GetQuestionContent.
            thenavModel.NavLibraryFilesContent = GetLibraryFilesContent(LibraryFileNameContains, SelectedSyllabus);
            thenavModel.NavPublishedFilesContent = GetPublishedFilesContent(PublishDirOrFile);
            thenavModel.NavLibraryFiles = TLibraryFileNames;

            return thenavModel;
        }
        #endregion


    }
}
