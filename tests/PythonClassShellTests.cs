/*
 * Exercises PythonClassShell against a small Python module written to a fresh temporary folder for
 * each test, so no test sees another's instance state. A shell is built from a file path, a class
 * name and a constructor argument. The tests then call methods, read their return values, and set
 * or read module-level variables.
 */
using System.IO;
using SolmeVex;
using Xunit;

namespace PelraNia.Tests
{
    public class PythonClassShellTests
    {
        static PythonClassShell Shell()
        {
            string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "greeter.py");
            File.WriteAllText(file, string.Join("\n",
                "version = 'one'",
                "class Greeter:",
                "    def __init__(self, name):",
                "        self.name = name",
                "        self.calls = 0",
                "    def Hello(self, other):",
                "        return 'Hello ' + other + ' from ' + self.name",
                "    def Touch(self):",
                "        self.calls += 1",
                "    def Calls(self):",
                "        return self.calls",
                "    def Setting(self):",
                "        return setting",
                ""));
            // The third argument goes to the class constructor, which is why Hello's reply ends
            // with "from shell".
            return new PythonClassShell(file, "Greeter", "shell");
        }

        [Fact]
        public void ConstructorArgumentReachesTheClassAndCallFunctionReturnsTheValue()
        {
            Assert.Equal("Hello you from shell", (string)Shell().CallFunction("Hello", "you"));
        }

        [Fact]
        public void CallMethodRunsTheMethod()
        {
            PythonClassShell shell = Shell();

            shell.CallMethod("Touch");
            shell.CallMethod("Touch");

            Assert.Equal(2, (int)shell.CallFunction("Calls"));
        }

        [Fact]
        public void SetVariableAndGetVariableWorkOnTheModuleScope()
        {
            PythonClassShell shell = Shell();

            // The module never defines setting, so Setting can only return it if SetVariable
            // places the name in the module scope that the method's global lookup reads.
            shell.SetVariable("setting", "set from C#");

            Assert.Equal("set from C#", (string)shell.CallFunction("Setting"));
            Assert.Equal("one", (string)shell.GetVariable("version"));
        }
    }
}
