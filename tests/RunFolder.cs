using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

// The steps read the current folder and Connections keeps static state: no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelreLia
{
    /// <summary>
    /// A new folder, made the current one for the length of a test, where the steps write log.txt.
    /// </summary>
    class RunFolder : IDisposable
    {
        public const string Baseline = "BaselineFiles/Baseline Files/";
        private readonly string previous = Environment.CurrentDirectory;
        public string Path { get; }

        public RunFolder(string name = "run")
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(Path);
            Environment.CurrentDirectory = Path;
        }

        public string Log => File.Exists("log.txt") ? File.ReadAllText("log.txt") : "";

        /// <summary>The lines between two separators: a step's name, what it logged and its result.</summary>
        public string[][] Blocks => Log.Split(new[] { new Logger().sep }, StringSplitOptions.None)
            .Select(b => b.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)).ToArray();

        public string Make(string file, string content = "")
        {
            string full = System.IO.Path.Combine(Path, file);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(full));
            File.WriteAllText(full, content);
            return full;
        }

        public static void MakeExecutable(string file)
        {
            Process.Start("chmod", "+x \"" + file + "\"").WaitForExit();
        }

        public static object Call(Type type, string method, params object[] args)
        {
            return type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, args);
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previous;
            // Directory.Delete fails on the folders named with backslashes that the steps make.
            Process.Start("rm", "-rf \"" + System.IO.Path.GetDirectoryName(Path) + "\"").WaitForExit();
        }
    }
}
