/*
 * Forwards profile, question, answer, marking-script and publishing operations to a Python class
 * through PythonClassShell and returns each call's string result. Every operation builds a fresh
 * shell with StartShell, passing the base path and data source path, then calls a function of the
 * same name, mostly with the profile type, references and id first. If anything throws, the
 * exception message is returned in place of a result and is also appended to the daily
 * UniverseErrors log. Publish and Unpublish first confirm that the resolved file path stays inside
 * a given directory, then hand off to CopyFileToDirectory or DeleteExistingFile.
 */
using System;

namespace SolmeVex
{
    public class ProfileOperation
    {
        /// <summary>
        /// Profile type, references and id are set once by the constructor and sent, in that order,
        /// as the leading arguments of every profile-scoped Python call.
        /// </summary>
        string proftype;
        string profrefs;
        string profId;
        /// <summary>
        /// The data source path; StartShell passes it as the second constructor argument, after the
        /// base path.
        /// </summary>
        string spath;
        /// <summary>
        /// Base path of the profile tree; StartShell passes it first, and Publish builds the
        /// profile directory from it.
        /// </summary>
        string dbase;
        string pythonfile;
        string pythonclass;
        /// <summary>
        /// The parameter order differs from the field order: BasePath comes before DataSourcePath
        /// here and also in the shell's constructor arguments.
        /// </summary>
        public ProfileOperation(string PythonFile, string PythonClass, string BasePath , string DataSourcePath, string profiletype, string profileReferences, string profileid)
        {
            this.proftype = profiletype;
            this.profrefs = profileReferences;
            this.profId = profileid;
            this.spath = DataSourcePath;
            this.dbase = BasePath;
            this.pythonfile = PythonFile;
            this.pythonclass = PythonClass;

        }
        /// <summary>
        /// Appends one timestamped line to
        /// Logs\&lt;MM-dd-yyyy&gt;\Activity&lt;MM-dd-yyyy&gt;_&lt;processStep&gt;.txt, relative to
        /// the current working directory, so each step gets its own file per day.
        /// </summary>
        public void Log(String logMessage, String processStep)
        {
            // The date is formatted once so the folder name and the file name use the same day;
            // the time in the log line is read again when it is written.
            string cdate = String.Format("{0:MM-dd-yyyy}", DateTime.Now);
            // CreateDirectory does nothing when the folder already exists, so calling Log
            // repeatedly is fine.
            System.IO.Directory.CreateDirectory("Logs\\" + cdate);
            using (System.IO.StreamWriter w = System.IO.File.AppendText("Logs\\" + cdate + "\\Activity" + cdate + "_" + processStep + ".txt"))
            {
                w.WriteLine("{0} | {1} | {2}", DateTime.Now.ToLongTimeString(), processStep, logMessage);
            }

        }

        #region Python shell starter
        /// <summary>
        /// Each call creates a new shell, so no Python object state is kept between operations.
        /// </summary>
        PythonClassShell StartShell()
        {
            return new PythonClassShell(this.pythonfile
                            , this.pythonclass,new object[] { this.dbase, this.spath });
        }
        #endregion
        #region Profile
        public string CreateProfile()
        {
            string ret = "";
            try
            {
                // A failure comes back as the exception message in the same string, so callers
                // cannot tell an error from a result by type alone.
                ret = StartShell().CallFunction("CreateProfile", new object[] { this.proftype, this.profrefs, this.profId }); 
                }
            catch (Exception ex)
            {
                ret = ex.Message;
                 Log(ret, "UniverseErrors");
            }
            return ret;
        }
        public string ListProfileContent()
        {
            string ret = "";
            try
            {
                
                ret = StartShell().CallFunction("ListProfileContent", new object[] { this.proftype, this.profrefs, this.profId });
               
            }
            catch (Exception ex)
            {
                ret = ex.Message;
                Log(ret, "UniverseErrors");
            }
            return ret;
        }

       
        #endregion
        #region Question
        public string CreateQuestionSet(string questionsetname)
        {
            string ret = "";
            try
            {
                ret = StartShell().CallFunction("CreateQuestionSet", new object[] { this.proftype, this.profrefs, this.profId, questionsetname });
            }
            catch (Exception ex)
            {
                ret = ex.Message;
                Log(ret, "UniverseErrors");
            }
            return ret;
        }
       /// <summary>
       /// The question set file name and folder are passed to the Python side without any change or
       /// check here.
       /// </summary>
       public string AddQuestion(string questionsetfilenamewithext, string questionfolder )
        {
            string ret = "";
            try
            {
                ret = StartShell().CallFunction("AddQuestion", new object[] { this.proftype, this.profrefs, this.profId, questionsetfilenamewithext, questionfolder });
            }
            catch (Exception ex)
            {
                ret = ex.Message;
                Log(ret, "UniverseErrors");
            }
            return ret;
        }
      
        #endregion
        #region Answer
        public string CreateAnswerSheet(string answersetname)
        {
            string ret = "";
            try
            {
                ret = StartShell().CallFunction("CreateAnswerSheet", new object[] { this.proftype, this.profrefs, this.profId, answersetname });
            }
            catch (Exception ex)
            {
                ret = ex.Message;
                Log(ret, "UniverseErrors");
            }
            return ret;
        }
        public string AddAnswer(string answersetfilenamewithext, string questionfolder, string answer)
        {
            string ret = "";
            try
            {
                ret = StartShell().CallFunction("AddAnswer", new object[] { this.proftype, this.profrefs, this.profId, answersetfilenamewithext, questionfolder, answer });
            }
            catch (Exception ex)
            {
                ret = ex.Message;
                Log(ret, "UniverseErrors");
            }
            return ret;
        }
        /// <summary>
        /// Takes the full path of an existing question set, unlike CreateQuestionSet, which takes
        /// only a name.
        /// </summary>
        public string CreateAnswerSheetForQuestionSet(string answersetname, string questionsetfullfilepath)
        {
            string ret = "";
            try
            {
                ret = StartShell().CallFunction("CreateAnswerSheetForQuestionSet", new object[] { this.proftype, this.profrefs, this.profId, answersetname, questionsetfullfilepath });
            }
            catch (Exception ex)
            {
                ret = ex.Message;
                Log(ret, "UniverseErrors");
            }
            return ret;
        }
        #endregion
        #region Markingscript
        /// <summary>
        /// The answer set is given as a full file path and sent without any check.
        /// </summary>
        public string AddMarkingScript(string marksheetname, string answersetfullfilepath)
        {
            string ret = "";
            try
            {
                ret = StartShell().CallFunction("AddMarkingScript", new object[] { this.proftype, this.profrefs, this.profId, marksheetname, answersetfullfilepath });
            }
            catch (Exception ex)
            {
                ret = ex.Message;
                Log(ret, "UniverseErrors");
            }
            return ret;

        }
        #endregion
        #region Publishing
        public string Publish(string shortfilenamewithext, string publishdirectory)
        {
            string ret = "";
            try
            {
                // Only the base path has its backslashes changed. For example, base "C:\data" with
                // type "t", refs "r" and id "7" gives "C:/data/t/r/7".
                string profilefulldirectory = this.dbase.Replace("\\", "/") + "/" + this.proftype + "/" + this.profrefs + "/" + this.profId;
                string fullfilename = profilefulldirectory + "/" + shortfilenamewithext;
                // Rejects names such as "../other/x.txt" that resolve to a file outside the
                // profile directory.
                if (!IsWithinDirectory(profilefulldirectory, fullfilename))
                {
                    throw new ArgumentException("The file name must refer to a file inside the profile directory.", nameof(shortfilenamewithext));
                }
                // The publish directory is normalized but not checked against anything before the
                // copy.
                publishdirectory = publishdirectory.Replace("\\", "/");
                ret = CopyFileToDirectory(fullfilename, publishdirectory);

            }
            catch (Exception ex)
            {
                ret = ex.Message;
                Log(ret, "UniverseErrors");
            }

            return ret;

        }
        public string Unpublish(string shortfilenamewithext, string publishdirectory)
        {
            string ret = "";
            try
            {

                // Here the containment check is made against the publish directory, not the
                // profile directory.
                publishdirectory = publishdirectory.Replace("\\", "/");
                string fullfilename = publishdirectory + "/" + shortfilenamewithext;
                if (!IsWithinDirectory(publishdirectory, fullfilename))
                {
                    throw new ArgumentException("The file name must refer to a file inside the publish directory.", nameof(shortfilenamewithext));
                }
                ret = DeleteExistingFile(fullfilename);
            }
            catch (Exception ex)
            {
                ret = ex.Message;
                Log(ret, "UniverseErrors");
            }
            return ret;

        }
        /// <summary>
        /// GetFullPath resolves ".." segments and normalizes separators on both paths. The trailing
        /// "/" makes base "C:/pub" reject "C:/pub2/x" while accepting "C:/pub/x". For example,
        /// "C:/pub/../s.txt" resolves to "C:\s.txt", which fails the check. The comparison ignores
        /// case.
        /// </summary>
        private static bool IsWithinDirectory(string basedirectory, string fullfilename)
        {
            string root = System.IO.Path.GetFullPath(basedirectory + "/");
            string target = System.IO.Path.GetFullPath(fullfilename);
            return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Does not check paths itself; its own catch turns shell failures into a returned message.
        /// Because of this, Publish's catch only sees failures from path building and the
        /// containment check.
        /// </summary>
        public string CopyFileToDirectory(string fullfilename, string directorypath)
        {
            string ret = "";
            try
            {
                ret = StartShell().CallFunction("CopyFileToDirectory", new object[] { fullfilename, directorypath });
            }
            catch (Exception ex)
            {
                ret = ex.Message;
                Log(ret, "UniverseErrors");
            }
            return ret;
        }

        /// <summary>
        /// Shell errors are caught and logged here, so Unpublish receives them as an ordinary
        /// returned string.
        /// </summary>
        public string DeleteExistingFile(string fullfilename)
        {
            string ret = "";
            try
            {
                ret = StartShell().CallFunction("DeleteExistingFile", new object[] { fullfilename });
            }
            catch (Exception ex)
            {
                ret = ex.Message;
                Log(ret, "UniverseErrors");
            }
            return ret;

        }
        #endregion


    }



}
