// Stand-in for the Windows Script Host object model (the COM library IWshRuntimeLibrary), which
// does not exist off Windows. A shortcut is saved as a plain text file at the path given to
// CreateShortcut, holding its target, arguments and working folder, one a line.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Arguments { get; set; }
        string WorkingDirectory { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }
    }

    class WshShortcut : IWshShortcut
    {
        private readonly string fullName;

        public WshShortcut(string fullName)
        {
            this.fullName = fullName;
        }

        public string TargetPath { get; set; }
        public string Arguments { get; set; }
        public string WorkingDirectory { get; set; }

        public void Save()
        {
            File.WriteAllLines(fullName, new[] { TargetPath, Arguments, WorkingDirectory });
        }
    }
}
