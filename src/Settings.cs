/*
 * Prepares a Windows machine by setting machine-wide environment variables, writing registry
 * values, importing a .reg file, running installers, setting the PowerShell execution policy and
 * creating desktop shortcuts. Each step is a static, parameterless method that returns a bool and
 * checks its own outcome afterwards: it reads back the variable or registry values, tests a
 * process exit code, or tests that the shortcut file exists. Installer and .reg paths hang off
 * Environment.CurrentDirectory plus a fixed "BaselineFiles\Baseline Files" subtree, so the process
 * must be started from the folder that holds that tree, while other folders come from Directories.
 * Most steps carry an Order attribute with a number; ImportPuttyRegistry and
 * CreateShortcutSystemCheck carry none.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace MelreLia
{
    class Settings
    {
        //  windows environment variables we need
        //
        static readonly string test3DEnvVar = "TEST3D_ROOT";
        static readonly string gteEnvVar = "GTE_PATH";

        //   https://www.codeproject.com/Answers/2573331/How-to-update-environment-variables-in-Csharp-and
        //
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessageTimeout(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam, uint fuFlags, uint uTimeout, out IntPtr lpdwResult);
        
        private const uint HWND_BROADCAST = 0xffff;
        private const uint WM_SETTINGCHANGE = 0x001A;
        private const uint SMTO_ABORTIFHUNG = 0x0002;

        /// <summary>
        /// One static logger is shared by every step, so all their paths, commands and outcomes are
        /// written through the same instance.
        /// </summary>
        private static Logger l = new Logger
        {
            LogFilePath = "log.txt",
        };


        // ok, i was being clever. its 8 because of this issue.
        // since i want to declare 'TEST3D_ROOT' to the site folder ,
        // that will trigger those processes to show up becaues the environment
        // changes.
        [Order(8)]
        static bool SetEnvVar_Test3DRoot()
        {
            // The Machine target writes the variable for all users, which needs administrative
            // rights, and .NET broadcasts the settings change to other windows; the current
            // process's own environment block is not changed by this call.
            Environment.SetEnvironmentVariable(
                test3DEnvVar,
                Directories.GetSiteFolder(),
                EnvironmentVariableTarget.Machine);

            l.LogLine($"{test3DEnvVar} set to {Directories.GetSiteFolder()}");

            // Success only means the variable now exists at machine scope; the value read back is
            // not compared with the site folder.
            return Environment.GetEnvironmentVariable(test3DEnvVar, EnvironmentVariableTarget.Machine) != null;
        }

        [Order(7)]
        static bool SetEnvVar_GTEPath()
        {
            Environment.SetEnvironmentVariable(
                gteEnvVar,
                Directories.GetGTEFolder(),
                EnvironmentVariableTarget.Machine);

            l.LogLine($"{gteEnvVar} set to {Directories.GetGTEFolder()}");

            // As with the other variable, a non-null read-back counts as success whatever path it
            // holds.
            return Environment.GetEnvironmentVariable(gteEnvVar, EnvironmentVariableTarget.Machine) != null;
        }

        // import the putty settings for the galaxy controller
        static bool ImportPuttyRegistry()
        {
            string currentDirectory = Environment.CurrentDirectory;
            // Plain concatenation: with a current directory of C:\setup this gives
            // C:\setup\BaselineFiles\Baseline Files\reg_files\, and the file name is appended to
            // it.
            string basePath = currentDirectory + @"\BaselineFiles\Baseline Files\reg_files\";
            string regFile = basePath + "PuTTY_for_Galaxy_Nova.reg";

            l.LogLine("Current Directory: " + currentDirectory);
            l.LogLine("Base Registry Path: " + basePath);
            l.LogLine("Putty Registry File Path: " + regFile);

            bool rt = false;
            if (Directory.Exists(basePath) && File.Exists(regFile))
            {
                l.LogLine("Directory and file exist. Proceeding with registry import.");
                // The file path is wrapped in quotes because the "Baseline Files" segment contains
                // a space, which would otherwise split it into two REG arguments.
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = "REG",
                    Arguments = "IMPORT \"" + regFile +  "\"",
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using (Process process = new Process())
                {
                    process.StartInfo = startInfo;
                    process.Start();               // Start the process
                    // This wait has no timeout, so a REG process that never exits blocks this
                    // step.
                    process.WaitForExit();          // Wait for the process to exit        
                    rt = process.ExitCode == 0;
                }
            }
            else
            {
                // When the folder or file is missing, REG is never started and the step returns
                // false.
                l.LogLine("ERROR: " + basePath + " or " + regFile + " do not exist");
            }

            // Succeeds only when REG exited with 0. This method has no Order attribute.
            return rt;
        }

        [Order(4)]
        static bool ImportNetworkPriorityRegistry()
        {
            string registryKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Multimedia\SystemProfile";
            l.LogLine(registryKey);

            // The registry view is chosen to match the OS bitness, so that a 32-bit process on a
            // 64-bit OS still writes the native key instead of the redirected one. Opening with
            // writable=true returns null when the key does not exist.
            RegistryKey currentMultimediaSystemProfile =
                Environment.Is64BitOperatingSystem ?
                     RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(registryKey, true) :
                     RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(registryKey, true);

            if (currentMultimediaSystemProfile != null)
            {
                l.LogLine("Registry opened");

                // Set NetworkThrottlingIndex
                currentMultimediaSystemProfile.SetValue("NetworkThrottlingIndex", unchecked((int)0xFFFFFFFF), RegistryValueKind.DWord);
                // The value written above is unchecked((int)0xFFFFFFFF), which is -1 as an int.
                // Its 32 bits are stored as the DWORD 0xFFFFFFFF, and reading it back as an int
                // gives -1, which is what the final check compares against.
                l.LogLine("NetworkThrottlingIndex set to 0xffffffff (-1)");

                // Set SystemResponsiveness to value 64 (100)
                currentMultimediaSystemProfile.SetValue("SystemResponsiveness", 100, RegistryValueKind.DWord);
                l.LogLine("SystemResponsiveness set to  0x64 (100)");

                // The key is closed and opened again, so the verification reads the stored values
                // rather than reusing the handle that wrote them.
                currentMultimediaSystemProfile.Close();
                // grab up what we just set and then compare that they are what we expect
                currentMultimediaSystemProfile =
                    Environment.Is64BitOperatingSystem ?
                         RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(registryKey, true) :
                         RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(registryKey, true);
                // GetValue falls back to 0 when a value is absent. DWORD values come back boxed as
                // int, so the cast holds, and a missing value fails the check below.
                var netThrottlingIndex = (int)currentMultimediaSystemProfile.GetValue("NetworkThrottlingIndex", 0);
                var systemResponsiveness = (int)currentMultimediaSystemProfile.GetValue("SystemResponsiveness", 0);

                l.LogLine("NetworkThrottlingIndex:" + netThrottlingIndex.ToString());
                l.LogLine("SystemResponsiveness:" + systemResponsiveness.ToString());
                currentMultimediaSystemProfile.Close();

                // Both values must read back as written (-1 and 100) for the step to succeed.
                return (netThrottlingIndex == -1) && (systemResponsiveness == 100);
            }
            else
            {
                // The key is missing, so nothing is written.
                l.LogLine("Registry not found");
                return false;
            }
        }

        [Order(1)]
        static bool RunPuttyInstall()
        {
            string puttyLocation = Environment.CurrentDirectory;
            puttyLocation += @"\BaselineFiles\Baseline Files\programs\";
            // The installer file name is fixed, so the package in programs\ must carry exactly
            // this name or the step only logs "not found" and returns false.
            string puttyFile = puttyLocation + @"putty-64bit-0.80-installer.msi";

            l.LogLine(puttyFile);
            bool rt = false;
            if (Directory.Exists(puttyLocation) && File.Exists(puttyFile))
            {
                Process p = new Process();

                // /quiet runs msiexec without UI. Standard output and error are redirected so they
                // can be copied into the log below.
                p.StartInfo = new ProcessStartInfo
                {
                    FileName = "msiexec.exe",
                    //this works during an silent install
                    Arguments = $"/quiet /i \"{puttyFile}\" ",
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                };

                l.LogLine("msiexec.exe " + $"/passive /quiet /i \"{puttyFile}\" ");

                // Each ReadToEnd returns only once the installer closes that stream, so most of
                // the install usually runs here, before the timed wait starts.
                p.Start();
                // Read the output (or the error)
                using (StreamReader output = p.StandardOutput)
                {
                    string outputText = output.ReadToEnd();
                    l.LogLine("output");
                    l.LogLine(outputText);
                }
                using (StreamReader err = p.StandardError)
                {
                    string errorText = err.ReadToEnd();
                    l.LogLine("error");
                    l.LogLine(errorText);
                }
                // 30000 ms is a 30-second limit. On timeout the process is killed and then waited
                // on without a limit, so ExitCode below can be read.
                if (!p.WaitForExit(30000))
                {
                    l.LogLine("Process timed out.");
                    p.Kill(); // Optional
                    p.WaitForExit();
                }
                else
                {
                    l.LogLine("Process completed.");
                }

                // ExitCode is read once a killed process has exited; it reports a non-zero code, so
                // a timeout counts as failure.
                rt = p.ExitCode == 0;
                // Dispose comes after ExitCode is read; reading ExitCode from a disposed Process
                // throws.
                p.Dispose();
                l.LogLine("command " + (rt ? "succeeded" : "failed"));
            }
            else
            {
                l.LogLine(puttyLocation + " or " + puttyFile + " not found");
            }

            return rt;
        }

        [Order(5)]
        static bool RunVCRedistInstall()
        {
            string redistLocation = Environment.CurrentDirectory;
            redistLocation += @"\BaselineFiles\Baseline Files\Support_Files\";
            // GetFiles is not recursive and does not filter by extension, so every file directly
            // in Support_Files is treated as an installer and run with the arguments below.
            string[] filePaths = Directory.Exists(redistLocation) ? Directory.GetFiles(redistLocation) : new string[0];
            l.LogLine(redistLocation);
            bool rt = false;
            // A missing or empty folder leaves rt false and runs nothing.
            if (Directory.Exists(redistLocation) && filePaths.Length > 0)
            {
                if (!Environment.Is64BitOperatingSystem)
                {
                    // On a 32-bit OS the list shrinks to the first file whose path does not
                    // contain the x64 installer name, so at most one file is run there.
                    filePaths = new string[] { filePaths.ToList().Where(x => !x.Contains("VC_redist.x64.exe")).First() };
                    l.LogLine("Not Installing 64 bit version");
                }
                else
                {
                    l.LogLine("Installing 32 bit & 64 bit version");
                }
                // rt starts true and is ANDed with each file's result. With exit codes 0 then any
                // non-zero value it goes true, then false, and every file is still attempted.
                rt = true;
                foreach (var redist in filePaths)
                {
                    Process p = new Process();

                    // Shell execute with the "runas" verb asks Windows to start each installer
                    // elevated, which can raise a consent prompt when the parent is not already
                    // elevated.
                    p.StartInfo = new ProcessStartInfo
                    {
                        FileName = redist,
                        Arguments = $"/install /quiet /norestart",
                        CreateNoWindow = true,
                        UseShellExecute = true,
                        Verb = "runas",
                    };

                    p.Start();

                    if (!p.WaitForExit(30000))
                    {
                        l.LogLine("Process timed out.");
                        p.Kill(); // Optional
                        p.WaitForExit();
                    }
                    else
                    {
                        l.LogLine("Process completed.");
                    }

                    // As in the other installer step, ExitCode is read before Dispose, and a
                    // killed process counts as a failure.
                    bool succeeded = p.ExitCode == 0;
                    p.Dispose();
                    l.LogLine("command " + (succeeded ? "succeeded" : "failed"));
                    rt = rt && succeeded;
                }
            }
            else
            {
                l.LogLine("error on " + redistLocation);
            }

            return rt;
        }

        /// <summary>
        /// Creates a shortcut to LMonitor
        /// </summary>
        /// <returns>whether or not it was created</returns>
        [Order(6)]
        static bool CreateShortcutLmonitor()
        {
            // This is the desktop of the user the process runs as, so the shortcut lands on that
            // user's desktop only.
            string desktopLocation = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            string shortcutLocation = desktopLocation + $"\\Lmonitor.lnk";
            l.LogLine("desktop and file destination");
            l.LogLine(desktopLocation);
            l.LogLine(shortcutLocation);

            // usually this is /Program Files/System/LMonitor.exe
            // Galaxy Nova keeps it in its own folder,
            // we will take the location for consistency then.
            var shell = new IWshRuntimeLibrary.WshShell();
            // CreateShortcut only builds the shortcut object in memory; nothing is written to disk
            // until Save is called.
            var shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(shortcutLocation);

            // constant simway folder for lmonitor at the moment.
            shortcut.TargetPath = Directories.GetSimwayFolder() + $"LMonitor.exe";
            // GetSimwayFolder is joined to "LMonitor.exe" by plain concatenation, so it has to end
            // with a path separator for the target to be correct.
            shortcut.WorkingDirectory = Directories.GetSimwayFolder();
            shortcut.Save();
            l.LogLine("shortcut target path: " + shortcut.TargetPath);
            l.LogLine("shortcut working dir: " + shortcut.WorkingDirectory);

            // Success only checks that the .lnk file exists, so neither the target executable nor
            // its folder is verified.
            bool rt = File.Exists(shortcutLocation);
            l.LogLine("shortcut " + (rt ? "created" : "failed"));
            return rt;
        }

        /// <summary>
        /// Factors in for a atypical folder structure difference in the system check scripts
        /// </summary>
        /// <returns>whether or not it was created</returns>
        static bool CreateShortcutSystemCheck()
        {
            // we want to add a shortcut
            string desktopLocation = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // the powershell script we want to run from that shortcut
            var filePath = Path.Combine(Directories.GetSystemCheckFolder(), "System_Check.ps1");
            // where we want to create the shortcut
            var shortcutLocation = Path.Combine(desktopLocation, $"SystemCheck.lnk");

            // Unlike the other shortcut steps, these paths are joined with Path.Combine, which
            // adds any missing separator between folder and file name.
            var shell = new IWshRuntimeLibrary.WshShell();
            IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(shortcutLocation);
            shortcut.TargetPath = "powershell.exe";
            // -noexit keeps the console open after the script finishes. -ExecutionPolicy Bypass
            // applies only to this PowerShell run, and the quotes keep a script path containing
            // spaces as a single argument.
            shortcut.Arguments = $"-noexit -ExecutionPolicy Bypass -File \"{filePath}\"";
            shortcut.WorkingDirectory = Directories.GetSystemCheckFolder();

            shortcut.Save();

            // All logging for this step happens after Save, so it records what was actually
            // written to the shortcut.
            bool rt = File.Exists(shortcutLocation);
            l.LogLine("desktop and file destination");
            l.LogLine(desktopLocation);
            l.LogLine(shortcutLocation);
            l.LogLine("shortcut target path: " + shortcut.TargetPath);
            l.LogLine("shortcut arguments: " + shortcut.Arguments);
            l.LogLine("shortcut working dir: " + shortcut.WorkingDirectory);
            l.LogLine("shortcut " + (rt ? "created" : "failed"));
            return rt;
        }

        [Order(3)]
        static bool CreateShortcutPuTTY()
        {
            string desktopLocation = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            string shortcutLocation = desktopLocation + $"\\PuTTY.lnk";
            l.LogLine("desktop and file destination");
            l.LogLine(desktopLocation);
            l.LogLine(shortcutLocation);
            var shell = new IWshRuntimeLibrary.WshShell();
            var shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(shortcutLocation);
            // The target folder is a fixed path and is not checked, so the shortcut is saved and
            // counted as created even if nothing is installed there.
            string puttyDir = $"C:\\Program Files\\PuTTY\\";
            shortcut.TargetPath = puttyDir + $"putty.exe";
            shortcut.WorkingDirectory = puttyDir;
            l.LogLine("shortcut target path: " + shortcut.TargetPath);
            l.LogLine("shortcut working dir: " + shortcut.WorkingDirectory);
            shortcut.Save();
            bool rt = File.Exists(shortcutLocation);
            l.LogLine("shortcut " + (rt ? "created" : "failed"));
            return rt;
        }

        //   this is the best choice I think given the python scripts and hopefully what it will take to get 
        //   the OBE exes to run in a sudo environment //
        [Order(0)]
        static bool SetupPowershellEnvironment()
        {
            string command = "PowerShell.exe";
            // RemoteSigned is set at CurrentUser scope, so it affects only the account this
            // process runs under; -Force suppresses the confirmation prompt.
            string argument = "-Command \"Set-ExecutionPolicy RemoteSigned -Scope CurrentUser -Force\"";
            Process p = new Process();

            p.StartInfo = new ProcessStartInfo()
            {
                FileName = command,
                Arguments = argument,
                CreateNoWindow = true,
                UseShellExecute = false,
                Verb = "runas",
            };

            l.LogLine(command + " " + argument);
            try
            {
                p.Start();

                // The limit here is 10000 ms (10 seconds). After a kill the process is waited on
                // again so its exit code can be read.
                if (!p.WaitForExit(10000))
                {
                    l.LogLine("Process timed out.");
                    p.Kill(); // Optional
                    p.WaitForExit();
                }
                else
                {
                    l.LogLine("Process completed.");
                }

                // The exit code is read before Dispose for the same reason as in the installer
                // steps.
                bool rt = (p.ExitCode == 0);
                p.Dispose();
                l.LogLine("command " + (rt ? "succeeded" : "failed"));
                return rt;
            }
            catch (Exception ex)
            {
                // Unlike the other steps, failures such as PowerShell not starting are caught
                // here, logged and turned into a false result instead of propagating.
                l.LogLine("Exception occurred: " + ex.Message);
                return false;
            }
        }
    }
}
