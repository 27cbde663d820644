/*
 * Loads a Python source file into an embedded IronPython engine, runs its top-level code once in a
 * private scope, and creates one instance of a named class with the given constructor arguments.
 * Later calls either read and write module-level variables in that scope or invoke members on that
 * instance, so all of them need the constructor to have completed. Log appends timestamped lines
 * to a per-day file under a Logs folder relative to the working directory.
 */
using System;
using System.IO;
using IronPython.Hosting;
using Microsoft.Scripting.Hosting;

namespace SolmeVex
{
    public class PythonClassShell {
        private ScriptEngine engine;
        private ScriptScope scope;
        private ScriptSource source;
        private CompiledCode compiled;
        private dynamic pythonClass;
        
        public PythonClassShell(string PythonFile, string className, params dynamic[] InitializingVariable){

            engine = Python.CreateEngine();
            scope = engine.CreateScope();
            source = engine.CreateScriptSourceFromFile(PythonFile);
            compiled = source.Compile();
            // Executing the module is what defines the class in the scope; the lookup below needs
            // the class name at module level.
            compiled.Execute(scope);
            dynamic pythonClassVariable = scope.GetVariable(className);
            pythonClass = engine.Operations.CreateInstance(pythonClassVariable, InitializingVariable);

        }
       
        
        /// <summary>
        /// Writes to Logs\year\month\day\Activity&lt;MM-dd-yyyy&gt;_&lt;step&gt;.txt. Folder parts
        /// are unpadded, so month 3 gives folder 3 while the file name uses 03.
        /// </summary>
        public void Log(string logMessage, string processStep)
        {
            string curDate = string.Format("{0:MM-dd-yyyy}", DateTime.Now);
            Directory.CreateDirectory("Logs\\" + System.DateTime.Now.Year.ToString() + "\\" + System.DateTime.Now.Month.ToString() + "\\" + System.DateTime.Now.Day.ToString());
            using (StreamWriter w = File.AppendText("Logs\\" + System.DateTime.Now.Year.ToString() + "\\" + System.DateTime.Now.Month.ToString() + "\\" + System.DateTime.Now.Day.ToString() + "\\Activity" + curDate + "_" + processStep + ".txt"))
            {
                w.WriteLine("{0} | {1} | {2}", DateTime.Now.ToLongTimeString(), processStep, logMessage);
            }
           
        }

        public void SetVariable(string variable, dynamic value)
        {
            // Acts on the module scope, not on the class instance.
            scope.SetVariable(variable, value);
        }

        public dynamic GetVariable(string variable)
        {
            return scope.GetVariable(variable);
        }

        /// <summary>
        /// Same call as CallFunction, but the member's return value is dropped.
        /// </summary>
        public void CallMethod(string method, params dynamic[] arguments)
        {
            engine.Operations.InvokeMember((object)pythonClass, method, arguments);
        }

        public dynamic CallFunction(string method, params dynamic[] arguments)
        {
            return engine.Operations.InvokeMember((object)pythonClass, method, arguments);
        }
        
    }

}
